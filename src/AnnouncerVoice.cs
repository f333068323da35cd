/*
 * Serializable data for one announcer voice pack, made of nested arrays. Announcer matches each
 * ClipValuePair amount exactly and plays one random clip from each matched array.
 */
using System;
using UnityEngine;

[Serializable]
public class AnnouncerVoice
{
    [Serializable]
    public class ClipValuePair
    {
        public int amount;

        /// <summary>
        /// One clip is picked at random, and an empty array plays nothing.
        /// </summary>
        public AudioClip[] clip;
    }

    [Serializable]
    public class ScoresToWin
    {
        public GameMode.GameModeInfo.ScoreType scoreType;

        public ClipValuePair[] announcements;
    }

    [Serializable]
    public class GameStart
    {
        public GameMode.GameModeInfo.AnnouncementType type;

        public AudioClip[] clip;
    }

    [Serializable]
    public class KingOfTheHill
    {
        public AudioClip[] hillMoved;

        public AudioClip[] hillControlled;

        public AudioClip[] hillContested;
    }

    public string name;

    public ScoresToWin[] scoreToWinAnnouncement;

    public ClipValuePair[] timeRemainingAnnouncement;

    public ClipValuePair[] killstreakAnnouncement;

    public AudioClip[] suicideAnnouncements;

    public AudioClip[] teamkillAnnouncements;

    public GameStart[] gameStartAnnouncements;

    /// <summary>
    /// Checked before gameStartAnnouncements in team modes.
    /// </summary>
    public GameStart[] teamGameStartAnnouncements;

    public KingOfTheHill kingOfTheHill;

    public AudioClip[] deniedWin;
}
