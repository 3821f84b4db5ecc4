// Stand-in for Microsoft's Remote Desktop ActiveX control (AxMSTSCLib / MSTSCLib), a Windows-only COM control that
// cannot be hosted here. It holds the session settings the RDP manager gives it, paints them (server, domain\user,
// desktop size, admin, gateway) and the scan codes it is sent, and raises OnDisconnected when disconnected.
// No connection to a remote desktop is made.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MSTSCLib;

namespace MSTSCLib
{
	public interface IMsRdpClientAdvancedSettings6
	{
		bool ConnectToAdministerServer { get; set; }
	}

	public interface IMsRdpClientAdvancedSettings8 : IMsRdpClientAdvancedSettings6
	{
		bool EnableCredSspSupport { get; set; }
		bool SmartSizing { get; set; }
	}

	public interface IMsRdpClientTransportSettings3
	{
		string GatewayHostname { get; set; }
		uint GatewayUsageMethod { get; set; }
		uint GatewayCredsSource { get; set; }
		uint GatewayProfileUsageMethod { get; set; }
		string GatewayUsername { get; set; }
		string GatewayPassword { get; set; }
		string GatewayDomain { get; set; }
	}

	public interface IMsTscNonScriptable
	{
		string ClearTextPassword { set; }
	}

	public interface IMsRdpClientNonScriptable : IMsTscNonScriptable
	{
		void SendKeys(int numKeys, ref bool pbArrayKeyUp, ref int plKeyData);
	}
}

namespace AxMSTSCLib
{
	public class IMsTscAxEvents_OnDisconnectedEvent
	{
		public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
		{
			this.discReason = discReason;
		}

		public int discReason;
	}

	public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

	public class AxMsRdpClient9NotSafeForScripting : Control
	{
		private readonly Settings _settings = new Settings();
		private readonly List<string> _keys = new List<string>();
		private string _password;

		public AxMsRdpClient9NotSafeForScripting()
		{
			BackColor = Color.FromArgb(0, 51, 102);
			ForeColor = Color.White;
		}

		public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;

		public string Server { get; set; }
		public string Domain { get; set; }
		public string UserName { get; set; }
		public int DesktopWidth { get; set; }
		public int DesktopHeight { get; set; }

		/// <summary> 1 while connected, 0 otherwise. </summary>
		public short Connected { get; private set; }

		public object AdvancedSettings => _settings;
		public IMsRdpClientAdvancedSettings8 AdvancedSettings8 => _settings;
		public IMsRdpClientTransportSettings3 TransportSettings3 => _settings;

		/// <summary> The password given through IMsTscNonScriptable; the stand-in shows only whether there is one. </summary>
		public bool HasPassword => !string.IsNullOrEmpty(_password);

		/// <summary> The keys received, "0x1D down" style, oldest first. </summary>
		public IReadOnlyList<string> ReceivedKeys => _keys;

		public string SessionText =>
			$"{Server} as {Domain}\\{UserName} {DesktopWidth}x{DesktopHeight}" +
			(_settings.ConnectToAdministerServer ? " admin" : "") +
			(_settings.GatewayUsageMethod == 0 ? "" : $" via {_settings.GatewayHostname} as {_settings.GatewayDomain}\\{_settings.GatewayUsername}");

		public void Connect()
		{
			// Connected becomes 1 at once, and this stub has no OnConnected event, whereas the
			// real control connects asynchronously, reports 2 while connecting and raises
			// OnConnected when the session is up.
			Connected = 1;
			_keys.Clear();
			Invalidate();
		}

		public void Disconnect()
		{
			if (Connected == 0)
				return;
			Connected = 0;
			Invalidate();
			OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(1));
		}

		public object GetOcx() => new Ocx(this);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var text = Connected > 0
				? "Remote desktop stand-in: " + SessionText + Environment.NewLine + "Keys: " + string.Join(" ", _keys.Skip(Math.Max(0, _keys.Count - 40)))
				: "Not connected";
			TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top);
		}

		private class Settings : IMsRdpClientAdvancedSettings8, IMsRdpClientTransportSettings3
		{
			public bool ConnectToAdministerServer { get; set; }
			public bool EnableCredSspSupport { get; set; }
			public bool SmartSizing { get; set; }
			public string GatewayHostname { get; set; }
			public uint GatewayUsageMethod { get; set; }
			public uint GatewayCredsSource { get; set; }
			public uint GatewayProfileUsageMethod { get; set; }
			public string GatewayUsername { get; set; }
			public string GatewayPassword { get; set; }
			public string GatewayDomain { get; set; }
		}

		private class Ocx : IMsRdpClientNonScriptable
		{
			private readonly AxMsRdpClient9NotSafeForScripting _owner;

			public Ocx(AxMsRdpClient9NotSafeForScripting owner) => _owner = owner;

			public string ClearTextPassword { set => _owner._password = value; }

			public unsafe void SendKeys(int numKeys, ref bool pbArrayKeyUp, ref int plKeyData)
			{
				fixed (bool* keyUp = &pbArrayKeyUp)
				fixed (int* keyData = &plKeyData)
					for (var i = 0; i < numKeys; i++)
						_owner._keys.Add("0x" + keyData[i].ToString("X2") + (keyUp[i] ? " up" : " down"));
				_owner.Invalidate();
			}
		}
	}
}
