/*
 * Three user profile flags: welcome screen, privacy prompt and alert statistics.
 */
using System;

namespace Entity
{
    public class ProfileInfo
    {
        public Boolean ShowWelcomeScreen { get; set; }

        public Boolean PrivacyDontAskAgain { get; set; }

        public Boolean AlertStatisticsEvritra { get; set; }
    }
}
