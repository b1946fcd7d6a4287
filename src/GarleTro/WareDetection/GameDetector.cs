/*
 * Finds which games from a games database are installed. The database is either injected or
 * deserialized from an embedded UTF-8 JSON resource. Detect runs each game's detection hints in
 * order through the discoverer chosen by the hint type. Discoverers record what they find, such as
 * InstallPath and DateModified, on the Game itself, which is then returned in the list. For a
 * detected game, the last-play hints then move DateModified to the newest time they report; any
 * exception from a hint counts as not detected.
 */
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.Collections.Generic;
namespace GarleTro.WareDetection
{
    internal class GameDetector : IWareDetector
    {
        readonly GamesDatabase _gamesDatabase;

        public GameDetector(
            GamesDatabase gamesDB = null)
        {
            // An injected database is used as is; otherwise the resource is deserialized, and if
            // that yields null the constructor throws ArgumentException, so _gamesDatabase is
            // never null afterwards.
            _gamesDatabase = gamesDB ?? JsonUtils.TryDeserializing<GamesDatabase>(GetGamesDBJson()) ?? throw new ArgumentException("Failed to initialize games database");
        }

        string GetGamesDBJson()
        {
            try
            {
                byte[] byteArray = Properties.Resources.game_detection_database;
                return System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            }
            catch
            {
                return null;
            }
        }

        public List<IWare> Detect()
        {
            var games = new List<IWare>();
            if (_gamesDatabase.Games == null)
            {
                return games;
            }


            foreach (var game in _gamesDatabase.Games)
            {
                if (DetectGameByHints(game))
                {
                    games.Add(game);
                }
            }

            return games;
        }

        bool DetectGameByHints(Game game)
        {
            if (game.GameDetectionHints == null)
            {
                return false;
            }


            // The first hint that succeeds wins and later hints are not run; last-play hints are
            // processed only for detected games.
            foreach (GameDetectionHint gameDetectionHint in game.GameDetectionHints)
            {
                if (ProcessGameDetectionHint(game, gameDetectionHint))
                {
                    ProcessLastPlayDetectionHints(game);
                    return true;
                }
            }

            return false;
        }

        void ProcessLastPlayDetectionHints(Game game)
        {
            if (game.LastPlayDetectionHints == null)
            {
                return;
            }

            // DateModified is reset to the MinValue timestamp and raised to the newest hint time,
            // so hints giving 1000 and 2000 leave 2000. If no hint gives a time, the earlier
            // value, possibly set by the discoverer, is restored.
            long oldDateValue = game.DateModified;
            game.DateModified = DateHelper.ConvertToUnixTimestamp(DateTime.MinValue);

            foreach (LastPlayHint hint in game.LastPlayDetectionHints)
            {
                var lastPlayTime = GetDateFromLastPlayTimeHint(hint, game);
                if (lastPlayTime != DateTime.MinValue)
                {
                    var tempTime = DateHelper.ConvertToUnixTimestamp(lastPlayTime);
                    if (game.DateModified < tempTime)
                    {
                        game.DateModified = tempTime;
                    }
                }

            }

            if (game.DateModified == DateHelper.ConvertToUnixTimestamp(DateTime.MinValue))
            {

                game.DateModified = oldDateValue;
            }

        }

        private bool ProcessGameDetectionHint(Game game, GameDetectionHint hint)
        {
            try
            {
                IGameHintDiscoverer discoverer;
                // Unknown hint types throw. The catch below turns that, and any discoverer
                // exception, into false, so one bad hint only skips itself.
                switch (hint.HintType)
                {
                    case GameDetectionHintType.Registry:
                        discoverer = new RegistryGameHintDiscoverer();
                        break;
                    case GameDetectionHintType.FilePath:
                        discoverer = new FileGameHintDiscoverer();
                        break;
                    case GameDetectionHintType.EpicGameId:
                        discoverer = new EpicGameHintDiscoverer();
                        break;
                    case GameDetectionHintType.SteamId:
                        discoverer = new SteamGameHintDiscoverer();
                        break;
                    case GameDetectionHintType.RegistryAndFilePath:
                        discoverer = new RegistryFilePathGameHintDiscoverer();
                        break;
                    case GameDetectionHintType.RiotGame:
                        discoverer = new RiotGameHintDiscoverer();
                        break;
                    default:
                        throw new Exception($"Unsupported detection type!");
                }

                return discoverer.Discover(game, hint);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to process game detection hint!", ex, new { hint });
            }

            return false;
        }

        /// <summary>
        /// A null hint or any exception gives MinValue, which ProcessLastPlayDetectionHints skips.
        /// </summary>
        private DateTime GetDateFromLastPlayTimeHint(LastPlayHint hint, Game game)
        {
            if (hint == null)
            {
                return DateTime.MinValue;
            }

            try
            {
                var timer = new LastPlayDetector();
                return timer.GetLastPlayTime(hint, game);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to process last play hint!", ex, new { hint });
            }

            return DateTime.MinValue;
        }
    }
}
