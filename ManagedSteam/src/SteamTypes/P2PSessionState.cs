/*
 * Read-only view of a peer-to-peer session's state, built by Create from a native memory block and
 * size, with getters that return the stored fields unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace ManagedSteam.SteamTypes {
	/// <summary>
	/// Sequential layout with 8-byte packing fixes field order and alignment, so reordering or
	/// retyping fields changes how the native block maps onto them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	public struct P2PSessionState {

		private byte connectionActive;
		private byte connecting;
		private byte p2pSessionError;
		private byte usingRelay;
		private int bytesQueuedForSend;
		private int packetsQueuedForSend;
		private uint remoteIP;
		private ushort remotePort;

		internal static P2PSessionState Create(IntPtr data, int dataSize) {
			return NativeHelpers.ConvertStruct<P2PSessionState>(data, dataSize);
		}

		public byte ConnectionActive {
			get { return this.connectionActive; }
		}

		public byte Connecting {
			get { return this.connecting; }
		}

		public byte P2PSessionError {
			get { return this.p2pSessionError; }
		}

		public byte UsingRelay {
			get { return this.usingRelay; }
		}

		public int BytesQueuedForSend {
			get { return this.bytesQueuedForSend; }
		}

		public int PacketsQueuedForSend {
			get { return this.packetsQueuedForSend; }
		}

		public uint RemoteIP {
			get { return this.remoteIP; }
		}

		public ushort RemotePort {
			get { return this.remotePort; }
		}
	}
}
