// Stand-in for the game's servers, which cannot be had here: the account web API that AccountManager
// posts to (a sign-in service) and the UDP game server that UDPClient and PingServer talk to. Both
// listen on 127.0.0.1 only; accounts and players are kept while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

static class Program
{
    const int GamePort = 747;
    static readonly (int x, int y) spawn = (100, 100);

    static void Main(string[] args)
    {
        string Option(string name, string fallback)
        {
            int at = Array.IndexOf(args, name);
            return at >= 0 ? args[at + 1] : fallback;
        }
        var world = new Dictionary<string, object>
        {
            ["mapSize"] = int.Parse(Option("--map-size", "200")),
            ["noiseScale"] = float.Parse(Option("--noise-scale", "40"), CultureInfo.InvariantCulture),
            ["octaves"] = int.Parse(Option("--octaves", "4")),
            ["persistence"] = float.Parse(Option("--persistence", "0.5"), CultureInfo.InvariantCulture),
            ["lacunarity"] = float.Parse(Option("--lacunarity", "2"), CultureInfo.InvariantCulture),
            ["seed"] = int.Parse(Option("--seed", "1")),
            ["offset"] = new { x = 0f, y = 0f },
        };
        var accounts = new AccountApi(int.Parse(Option("--http-port", "5080")));
        new Thread(accounts.Serve) { IsBackground = true }.Start();
        new GameServer(Option("--description", "Serveur de test"), JsonSerializer.Serialize(world)).Serve();
    }

    /// <summary>POST /api/AloneServer/create-account and /get-account.</summary>
    sealed class AccountApi
    {
        readonly HttpListener listener = new();
        readonly Dictionary<string, (string username, string password)> accountsByHash = new();

        public AccountApi(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Account API on http://127.0.0.1:{port}/api/AloneServer");
        }

        public void Serve()
        {
            while (true)
            {
                var context = listener.GetContext();
                using var body = new StreamReader(context.Request.InputStream);
                object answer = null;
                try
                {
                    var request = JsonDocument.Parse(body.ReadToEnd()).RootElement;
                    string Field(string name) => request.TryGetProperty(name, out var value) ? value.GetString() : null;
                    answer = context.Request.HttpMethod != "POST" ? null : context.Request.Url.AbsolutePath switch
                    {
                        "/api/AloneServer/create-account" => new { status = Create(Field("username"), Field("password"), Field("hashCode")) },
                        "/api/AloneServer/get-account" => new { data = accountsByHash.TryGetValue(Field("hashCode") ?? "", out var account) ? new { account.username } : null },
                        _ => null,
                    };
                }
                catch (JsonException)
                {
                    context.Response.StatusCode = 400;
                }
                if (answer == null && context.Response.StatusCode == 200) context.Response.StatusCode = 404;
                var bytes = Encoding.UTF8.GetBytes(answer == null ? "" : JsonSerializer.Serialize(answer));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
                Console.WriteLine($"{context.Request.Url.AbsolutePath} -> {context.Response.StatusCode} {Encoding.UTF8.GetString(bytes)}");
            }
        }

        bool Create(string username, string password, string hashCode)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(hashCode) || accountsByHash.Values.Any(a => a.username == username)) return false;
            accountsByHash[hashCode] = (username, password);
            return true;
        }
    }

    /// <summary>UDP on 127.0.0.1:747; a message is command:username[:content].</summary>
    sealed class GameServer
    {
        sealed class Player
        {
            public IPEndPoint endPoint;
            public int x, y;
            public DateTime seen;
        }

        readonly UdpClient socket = new(new IPEndPoint(IPAddress.Loopback, GamePort));
        readonly Dictionary<string, Player> players = new();
        readonly string description, worldJson;

        public GameServer(string description, string worldJson)
        {
            (this.description, this.worldJson) = (description, worldJson);
            Console.WriteLine($"Game server on udp 127.0.0.1:{GamePort}");
        }

        public void Serve()
        {
            while (true)
            {
                IPEndPoint sender = null;
                var parts = Encoding.UTF8.GetString(socket.Receive(ref sender)).Split(':', 3);
                Console.WriteLine($"{sender} {string.Join(":", parts)}");
                if (parts.Length < 2) continue;
                string command = parts[0], username = parts[1], content = parts.Length > 2 ? parts[2] : "";
                // Any message, the heartbeat among them, marks its player seen.
                if (players.TryGetValue(username, out var known)) (known.endPoint, known.seen) = (sender, DateTime.Now);
                try
                {
                    Handle(sender, command, username, content, known);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("Bad message: " + e.Message);
                }
            }
        }

        void Handle(IPEndPoint sender, string command, string username, string content, Player known)
        {
            switch (command)
            {
                case "ping":
                    Send(sender, "server_description:" + description);
                    break;
                case "get_world_data":
                    Send(sender, "world_data:" + worldJson);
                    break;
                case "get_players_state":
                    if (known == null)
                    {
                        players[username] = known = new Player { endPoint = sender, x = spawn.x, y = spawn.y, seen = DateTime.Now };
                        Tell(username, "new_connection:" + State(username, known));
                    }
                    Send(sender, "get_players_state:[" + string.Join(",", players.Select(p => State(p.Key, p.Value))) + "]");
                    break;
                case "jump_action" when known != null:
                    var cells = content.Split(';').Take(2).Select(cell => cell.Split(',').Select(int.Parse).ToArray()).ToArray();
                    (known.x, known.y) = (cells[0][0] + cells[1][0], cells[0][1] + cells[1][1]);
                    Tell(username, $"jump_action:{username}:{content}");
                    break;
                case "disconnect" when known != null:
                    players.Remove(username);
                    Tell(username, "disconnect:" + username);
                    break;
            }
        }

        static string State(string username, Player player) =>
            JsonSerializer.Serialize(new Dictionary<string, string> { ["username"] = username, ["x"] = player.x.ToString(), ["y"] = player.y.ToString() });

        void Send(IPEndPoint to, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            socket.Send(bytes, bytes.Length, to);
        }

        // To every other player.
        void Tell(string sender, string message)
        {
            foreach (var (name, player) in players.Where(p => p.Key != sender))
                Send(player.endPoint, message);
        }
    }
}
