// Stand-in for the AppWarp client library: a line protocol over TCP to the server stand-in in
// stubs/WarpServer, at the address of the setting WARP_SERVER (host:port, default localhost:12346).
// Update pumps the socket and raises the events on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace AppWarp {
	public class WarpClient {
		public Action<string> OnUserJoined, OnUserLeft, OnMessage;
		NetworkStream stream;
		readonly List<byte> pending = new List<byte>();

		public bool Connect(string user) {
			var address = (Environment.GetEnvironmentVariable("WARP_SERVER") ?? "localhost:12346").Split(':');
			try {
				stream = new TcpClient(address[0], int.Parse(address[1])).GetStream();
			}
			catch (SocketException) {
				return false;
			}
			Send("user " + user);
			return true;
		}

		public void JoinRoom() { Send("join"); }
		public void SendMessage(string message) { Send("msg " + message); }
		public void LeaveRoom() { Send("leave"); }
		public void DeleteRoom() { Send("delete"); }

		public void Disconnect() {
			stream?.Close();
			stream = null;
			pending.Clear();
		}

		void Send(string line) {
			try {
				stream?.Write(Encoding.UTF8.GetBytes(line + "\n"));
			}
			catch (IOException) {
				Disconnect();
			}
		}

		public void Update() {
			var buffer = new byte[4096];
			try {
				while (stream != null && stream.DataAvailable)
					pending.AddRange(new ArraySegment<byte>(buffer, 0, stream.Read(buffer)));
			}
			catch (IOException) {
				Disconnect();
			}
			int end;
			while (stream != null && (end = pending.IndexOf((byte)'\n')) >= 0) {
				var line = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray()).Split(' ', 2);
				pending.RemoveRange(0, end + 1);
				var handler = line[0] == "joined" ? OnUserJoined : line[0] == "left" ? OnUserLeft : OnMessage;
				handler?.Invoke(line.Length > 1 ? line[1] : "");
			}
		}
	}
}
