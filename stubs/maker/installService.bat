#!/bin/sh
# Stand-in for the maker's service install script (App\installService.bat, given the service program's path): appends its command line to LSC_STUB_LOG and exits 0.
[ -n "$LSC_STUB_LOG" ] && echo "installService.bat $*" >> "$LSC_STUB_LOG"
exit 0
