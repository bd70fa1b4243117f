// Stand-in for the AppWarp game server: keeps rooms of two, tells a room's users who joins and who
// leaves, relays a message to the other user in the room, and deletes a room on request. It
// listens on loopback at the port of the setting WARP_SERVER (host:port, default localhost:12346).
// Lines in: "user NAME", "join", "msg TEXT", "leave", "delete"; lines out: "joined NAME",
// "left NAME", "msg TEXT".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class Room {
	public readonly List<User> users = new List<User>();
	public bool full;
}

class User {
	public string name = "?";
	public Room room;
	public StreamWriter writer;
}

static class Program {
	static readonly List<Room> rooms = new List<Room>();

	static void Main() {
		var port = int.Parse((Environment.GetEnvironmentVariable("WARP_SERVER") ?? "localhost:12346").Split(':')[1]);
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("warp server listening on port " + port);
		while (true) {
			var tcp = listener.AcceptTcpClient();
			new Thread(() => Serve(tcp)).Start();
		}
	}

	static void Serve(TcpClient tcp) {
		var user = new User { writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" } };
		try {
			var reader = new StreamReader(tcp.GetStream());
			string line;
			while ((line = reader.ReadLine()) != null) {
				var words = line.Split(' ', 2);
				lock (rooms) {
					if (words[0] == "user") user.name = words[1];
					else if (words[0] == "join") Join(user);
					else if (words[0] == "msg" && user.room != null) {
						foreach (var other in user.room.users)
							if (other != user) Tell(other, line);
					}
					else if (words[0] == "leave") Leave(user);
					else if (words[0] == "delete" && user.room != null) {
						rooms.Remove(user.room);
						Console.WriteLine("room of " + user.name + " deleted");
						Leave(user);
					}
				}
			}
		}
		catch (IOException) { }
		lock (rooms) Leave(user);
		tcp.Close();
	}

	// An open room is one that has never held two users.
	static void Join(User user) {
		var room = rooms.Find(r => !r.full);
		if (room == null) rooms.Add(room = new Room());
		foreach (var u in room.users) Tell(user, "joined " + u.name);
		room.users.Add(user);
		room.full = room.users.Count == 2;
		user.room = room;
		foreach (var u in room.users) Tell(u, "joined " + user.name);
		Console.WriteLine(user.name + " joined a room of " + room.users.Count);
	}

	static void Leave(User user) {
		var room = user.room;
		if (room == null) return;
		user.room = null;
		room.users.Remove(user);
		foreach (var u in room.users) Tell(u, "left " + user.name);
		if (room.users.Count == 0) rooms.Remove(room);
		Console.WriteLine(user.name + " left");
	}

	static void Tell(User user, string line) {
		try {
			user.writer.WriteLine(line);
		}
		catch (Exception) { }
	}
}
