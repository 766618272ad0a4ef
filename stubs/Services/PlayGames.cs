// Stand-in for the Google Play Games service: a local player's sign-in, leaderboards, achievements and saved games (files in a cloud folder on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PlayGames
{
    // One client of the service. Results come back on a later frame, as from the service. The local player
    // is always the same account; its saved games are files in CloudFolder, so installs (PlayerPrefs folders)
    // that share one cloud folder are installs of one account.
    public class PlayGamesClient
    {
        public const string LocalPlayerName = "Local Player";

        private readonly Dictionary<string, long> scores = new Dictionary<string, long>();

        public bool IsSignedIn { get; private set; }

        public string PlayerName { get { return IsSignedIn ? LocalPlayerName : null; } }

        public static string CloudFolder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("CLOUD_SAVE_PATH");
                return !string.IsNullOrEmpty(path) ? path : Path.GetFullPath(Path.Combine(Application.persistentDataPath, "..", "cloud"));
            }
        }

        // This install remembers an interactive sign-in until a sign-out, and only then does a silent sign-in succeed.
        private static string SignedInMarker { get { return Path.Combine(Application.persistentDataPath, "PlayGames.signedin"); } }

        public void SignIn(bool silent, Action<bool> done)
        {
            Engine.Later(10, () =>
            {
                IsSignedIn = !silent || File.Exists(SignedInMarker);
                if (IsSignedIn)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(SignedInMarker));
                    File.WriteAllText(SignedInMarker, LocalPlayerName);
                }
                Print((silent ? "silent " : "") + "sign-in: " + (IsSignedIn ? "signed in as " + LocalPlayerName : "not signed in"));
                if (done != null)
                    done(IsSignedIn);
            });
        }

        public void SignOut()
        {
            IsSignedIn = false;
            File.Delete(SignedInMarker);
            Print("signed out");
        }

        // A leaderboard keeps the best score it was given.
        public void SubmitScore(string leaderboard, long score)
        {
            if (!IsSignedIn)
                return;
            long best;
            if (!scores.TryGetValue(leaderboard, out best) || score > best)
                scores[leaderboard] = score;
            Print("leaderboard " + leaderboard + ": score " + score + ", best " + scores[leaderboard]);
        }

        // A null leaderboard shows them all.
        public void ShowLeaderboards(string leaderboard)
        {
            if (scores.Count == 0)
                Print("leaderboards: no scores");
            foreach (var pair in scores)
            {
                if (leaderboard == null || leaderboard == pair.Key)
                    Print("leaderboard " + pair.Key + ": " + LocalPlayerName + " " + pair.Value);
            }
        }

        // Nothing in the game unlocks an achievement, so there are none to list.
        public void ShowAchievements()
        {
            Print("achievements: none unlocked");
        }

        public void OpenSavedGame(string name, Action<bool> done)
        {
            Engine.Later(2, () =>
            {
                Print("saved game " + name + (IsSignedIn ? ": opened" : ": not signed in"));
                done(IsSignedIn);
            });
        }

        // Null when signed out, an empty array when nothing was saved yet.
        public void ReadSavedGame(string name, Action<byte[]> done)
        {
            Engine.Later(2, () =>
            {
                string path = SavePath(name);
                byte[] data = !IsSignedIn ? null : File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                Print("saved game " + name + ": read " + (data == null ? "failed, not signed in" : data.Length + " bytes"));
                if (done != null)
                    done(data);
            });
        }

        public void WriteSavedGame(string name, byte[] data, string description, TimeSpan playedTime, Action<bool> done)
        {
            Engine.Later(2, () =>
            {
                if (IsSignedIn)
                {
                    Directory.CreateDirectory(CloudFolder);
                    File.WriteAllBytes(SavePath(name), data);
                }
                Print("saved game " + name + ": " + (IsSignedIn ? "wrote " + data.Length + " bytes (" + description + ", played " + playedTime + ")" : "write failed, not signed in"));
                if (done != null)
                    done(IsSignedIn);
            });
        }

        public void DeleteSavedGame(string name)
        {
            if (IsSignedIn)
                File.Delete(SavePath(name));
            Print("saved game " + name + (IsSignedIn ? ": deleted" : ": delete failed, not signed in"));
        }

        private static string SavePath(string name) { return Path.Combine(CloudFolder, name + ".sav"); }

        private static void Print(string line) { Console.Out.WriteLine("[PlayGames] " + line); }
    }
}
