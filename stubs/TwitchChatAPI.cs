// Stand-in for the TwitchChatAPI mod: instead of a connection to Twitch chat, it reads chat lines from a TextReader.
using System;
using System.IO;

namespace TwitchChatAPI
{
    public static class API
    {
        public static event Action<string, string> OnMessage;
        public static event Action<string, int, string> OnCheer;
        public static event Action<string> OnSub;
        public static event Action<string, int> OnRaid;

        internal static void Receive(string line)
        {
            var words = line.Split(new[] { ' ' }, 3);
            var rest = words.Length > 2 ? words[2] : "";
            var cheer = rest.Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "message": OnMessage?.Invoke(words[1], rest); break;
                case "cheer": OnCheer?.Invoke(words[1], int.Parse(cheer[0]), cheer.Length > 1 ? cheer[1] : ""); break;
                case "sub": OnSub?.Invoke(words[1]); break;
                case "raid": OnRaid?.Invoke(words[1], int.Parse(rest)); break;
            }
        }
    }
}

namespace TwitchChatAPI.Parser.Command
{
    /// <summary>
    /// Reads `message USER TEXT…`, `cheer USER BITS [TEXT…]`, `sub USER` and `raid USER VIEWERS`, a line each.
    /// </summary>
    public static class ChatConnection
    {
        public static void Read(TextReader input)
        {
            for (string line; (line = input.ReadLine()) != null;) API.Receive(line);
        }
    }
}
