using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace MisaZo.Types
{
	/// <summary>
	/// Interfaces with a <see cref="Socket"/> for sending and receiving structured data.
	/// </summary>
	public class SocketInterface
	{
		private Socket _socket;
		private readonly List<object> _receivedMessages = new List<object>();
		/// <summary>
		/// Pairs of a type test and a handler; a single receiver is removed after its first
		/// message.
		/// </summary>
		private readonly List<Tuple<Func<Type, bool>, Action<object>>> _receiversSingle = new List<Tuple<Func<Type, bool>, Action<object>>>();
		private readonly List<Tuple<Func<Type, bool>, Action<object>>> _receiversMultiple = new List<Tuple<Func<Type, bool>, Action<object>>>();

		/// <summary>
		/// Occurs when any message is received.
		/// </summary>
		public event EventHandler<Events.ParameterEventArgs<object>> Received;

		/// <summary>
		/// Initializes a new instance of the <see cref="SocketInterface"/> class.
		/// </summary>
		/// <param name="socket">The socket.</param>
		/// <param name="serializer">The serializer.</param>
		public SocketInterface(Socket socket, Interfaces.ISerializer serializer)
		{
			_socket = socket;
			Serializer = serializer;
		}

		/// <summary>
		/// Sets the socket.
		/// </summary>
		public Socket Socket { set => _socket = value; }

		/// <summary>
		/// Gets the serializer.
		/// </summary>
		public Interfaces.ISerializer Serializer { get; private set; }

		/// <summary>
		/// Requests a response to the specified request message.
		/// </summary>
		/// <typeparam name="T">The type of the expected response.</typeparam>
		/// <param name="requestMessage">The request message.</param>
		/// <param name="processResponse">The response processor.</param>
		public void Request<T>(object requestMessage, Action<T> processResponse)
			where T : class
		{
			Send(requestMessage);
			// A reply that comes first waits in _receivedMessages until a matching receiver
			// exists, so attaching after Send loses nothing.
			AttachReceiver<T>(processResponse, false);
		}

		/// <summary>
		/// Adds a receiver for a specific type.
		/// </summary>
		/// <typeparam name="T">The type.</typeparam>
		/// <param name="receiver">The receiver.</param>
		/// <param name="multiple">if set to <c>true</c> [multiple]; otherwise the receiver will unregister itself upon receiving a message.</param>
		public void AttachReceiver<T>(Action<T> receiver, bool multiple)
		{
			// Matches the exact type only; a message of a derived type does not reach this
			// receiver.
			AttachReceiver(t => t == typeof(T), o => receiver((T)o), multiple);
		}

		/// <summary>
		/// Adds a receiver using a condition type filter.
		/// </summary>
		/// <param name="matchType">The match type.</param>
		/// <param name="receiver">The receiver.</param>
		/// <param name="multiple">if set to <c>true</c> [multiple]; otherwise the receiver will unregister itself upon receiving a message.</param>
		public void AttachReceiver(Func<Type, bool> matchType, Action<object> receiver, bool multiple)
		{
			if (multiple)
			{
				_receiversMultiple.Add(new Tuple<Func<Type, bool>, Action<object>>(matchType, receiver));
			}
			else
			{
				_receiversSingle.Add(new Tuple<Func<Type, bool>, Action<object>>(matchType, receiver));
			}
		}

		/// <summary>
		/// Sends a message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Send(object message)
		{
			var stream = new System.IO.MemoryStream();
			Serializer.Write(stream, message);
			var bytes = stream.ToArray();
			// Frame: the byte count as a 4-byte Int32 in the machine's byte order, followed by the
			// serialized bytes.
			var length = BitConverter.GetBytes(bytes.Length);
			_socket.Send(length);
			_socket.Send(bytes.ToArray());
		}

		/// <summary>
		/// Receives messages.
		/// </summary>
		/// <returns></returns>
		public Enums.ReceiveMessagesResult ReceiveMessages()
		{
			// A socket that polls readable with nothing available has been closed by the other
			// side.
			if (!_socket.Connected || _socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0)
				return Enums.ReceiveMessagesResult.Disconnected;

			if (_socket.Available > 0)
				DoReceiveMessages();

			var matchesInvoked = false;
			// At most one message is dispatched per call: every match leaves both loops, which
			// also keeps the Remove calls from breaking the foreach enumerations.
			foreach (var message in _receivedMessages)
			{
				foreach (var receiver in _receiversSingle)
				{
					if (receiver.Item1(message.GetType()))
					{
						_receivedMessages.Remove(message);
						_receiversSingle.Remove(receiver);
						receiver.Item2(message);
						matchesInvoked = true;
						break;
					}
				}
				if (matchesInvoked) break;
				// For each message, single receivers are tried before multiple ones.
				foreach (var receiver in _receiversMultiple)
				{
					if (receiver.Item1(message.GetType()))
					{
						_receivedMessages.Remove(message);
						receiver.Item2(message);
						matchesInvoked = true;
						break;
					}
				}
				if (matchesInvoked) break;
			}

			if (matchesInvoked) return Enums.ReceiveMessagesResult.MessageProcessed;
			if (_receivedMessages.Count > 0) return Enums.ReceiveMessagesResult.MessagesNotProcessed;
			return Enums.ReceiveMessagesResult.NoMessages;
		}

		private void DoReceiveMessages()
		{
			// The 4-byte length prefix is read in pieces until it is complete or Receive returns
			// 0.
			var length = BitConverter.GetBytes(0);
			var bytes = _socket.Receive(length);
			while (bytes > 0 && bytes < length.Length)
			{
				var read = _socket.Receive(length, bytes, length.Length - bytes, SocketFlags.None);
				if (read == 0) break;
				bytes += read;
			}
			// Only one framed message is read per call, even when more bytes are available.
			if (bytes == length.Length)
			{
				var byteLength = BitConverter.ToInt32(length, 0);
				var byteArray = new byte[byteLength];
				_socket.ReceiveFull(byteArray);
				System.IO.Stream stream = new System.IO.MemoryStream(byteArray);
				var message = Serializer.Read(stream);
				_receivedMessages.Add(message);
			}
		}

		/// <summary>
		/// Called when <see cref="Received"/> is triggered.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected void OnReceived(Events.ParameterEventArgs<object> e)
		{
			Received?.Invoke(this, e);
		}
	}
}
