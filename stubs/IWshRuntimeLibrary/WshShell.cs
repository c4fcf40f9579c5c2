// Stands in for the IWshRuntimeLibrary interop of Windows Script Host (tlbimp of wshom.ocx): WshShell.CreateShortcut and IWshShortcut.TargetPath.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    /// <summary>
    /// A shortcut read from its .lnk file (MS-SHLLINK): TargetPath is the LinkInfo's local base
    /// path followed by its common path suffix; empty when the file is missing or has none.
    /// </summary>
    internal class WshShortcut : IWshShortcut
    {
        internal WshShortcut(string pathLink)
        {
            TargetPath = "";
            if (!File.Exists(pathLink))
            {
                return;
            }
            byte[] link = File.ReadAllBytes(pathLink);
            if (link.Length < 0x4C || BitConverter.ToInt32(link, 0) != 0x4C)
            {
                return;
            }
            int flags = BitConverter.ToInt32(link, 0x14);
            int position = 0x4C;
            // HasLinkTargetIDList: an IDList of the given size comes first.
            if ((flags & 0x1) != 0)
            {
                position += 2 + BitConverter.ToUInt16(link, position);
            }
            // HasLinkInfo, with VolumeIDAndLocalBasePath.
            if ((flags & 0x2) != 0 && position + 0x1C <= link.Length)
            {
                int linkInfoFlags = BitConverter.ToInt32(link, position + 0x08);
                if ((linkInfoFlags & 0x1) != 0)
                {
                    string basePath = ReadString(link, position + BitConverter.ToInt32(link, position + 0x10));
                    string suffix = ReadString(link, position + BitConverter.ToInt32(link, position + 0x18));
                    TargetPath = basePath + suffix;
                }
            }
        }

        public string TargetPath { get; set; }

        private static string ReadString(byte[] data, int offset)
        {
            int end = offset;
            while (end < data.Length && data[end] != 0)
            {
                end++;
            }
            return Encoding.Default.GetString(data, offset, end - offset);
        }
    }
}
