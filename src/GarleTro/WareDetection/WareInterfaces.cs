using System;
using System.Collections.Generic;

namespace GarleTro.WareDetection
{
    /// <summary>
    /// Something installed on the machine that the install API is told about.
    /// </summary>
    public interface IWare
    {
        Detection Get();
    }

    public interface IWareDetector
    {
        List<IWare> Detect();
    }

    /// <summary>
    /// Decides from one hint whether a game is installed, filling its install path and date.
    /// </summary>
    public interface IGameHintDiscoverer
    {
        bool Discover(Game game, GameDetectionHint hint);
    }

    /// <summary>
    /// The last time a game was played, or DateTime.MinValue when it cannot be told.
    /// </summary>
    public interface ILastPlayHintDiscoverer
    {
        DateTime GetLastPlayTime(string hintPath, string hintKey);
    }

    public enum GameDetectionHintType
    {
        Registry,
        FilePath,
        EpicGameId,
        SteamId,
        RegistryAndFilePath,
        RiotGame
    }

    [Flags]
    public enum GameDetectionHintOption
    {
        None = 0,
        IncludeSubFolders = 1
    }

    public enum LastPlayHintType
    {
        SystemPath,
        FileFullPath,
        FileInInstallDir,
        SteamGameId,
        SystemPathWithUnknownDir,
        UplayGameId
    }
}
