/*
 * Maps a LastPlayHint to the ILastPlayHintDiscoverer for its type and returns that discoverer's
 * UTC time. It returns DateTime.MinValue when the type is unknown or anything throws.
 */
using System;

namespace GarleTro.WareDetection
{
    public class LastPlayDetector
    {
        public DateTime GetLastPlayTime(LastPlayHint hint, Game game)
        {
            try
            {
                // A new discoverer is built per call; only the FileInInstallDir case takes game
                // state, namely the game's InstallPath.
                ILastPlayHintDiscoverer discoverer;
                switch(hint.HintType)
                {
                    case LastPlayHintType.SystemPath:
                        discoverer = new SystemPathLastPlayDiscoverer();
                        break;
                    case LastPlayHintType.FileFullPath:
                        discoverer = new FullPathLastPlayDiscoverer();
                        break;
                    case LastPlayHintType.FileInInstallDir:
                        discoverer = new InstallPathLastPlayDiscoverer(game.InstallPath);
                        break;
                    case LastPlayHintType.SteamGameId:
                        discoverer = new SteamGameLastPlayDiscoverer();
                        break;
                    case LastPlayHintType.SystemPathWithUnknownDir:
                        discoverer = new SystemPathWithUnknownDirLastPlayDiscoverer();
                        break;
                    case LastPlayHintType.UplayGameId:
                        discoverer = new UplayPathLastPlayDiscoverer();
                        break;
                    default:
                        throw new Exception($"Unsupported play time hint {hint.HintType}");
                }

                // HintPath and HintKey are passed positionally, and each discoverer reads them its
                // own way; SteamGameLastPlayDiscoverer, for example, takes them as a user id and a
                // game id.
                return discoverer.GetLastPlayTime(hint.HintPath, hint.HintKey);
            }
            catch
            {
                // ignored
            }

            return DateTime.MinValue;
        }
    }
}
