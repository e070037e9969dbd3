using System;
using System.Collections.Generic;

using App.Hardware;
using App.Monitoring;
using App.Remote;
using App.Usb;

namespace App.Settings
{
	/// <summary>
	/// The live session: the host of the first comm-center client. GetInterface (Connect) borrows
	/// the interface of a kind from the manager through Factory, FreeInterface (CurrentId) and the
	/// end of the session give it back through Releaser; ReaderIdentifier (ReadCard) reads the
	/// header of the borrowed interface's reader, after trying its handshake steps when it has
	/// found none yet. Every other command goes to the manager. Taking and giving back are
	/// announced with the interface's item.
	/// </summary>
	public class LiveSession : DownloadSession.IDownloadSessionHost
	{
		public delegate IMonitor StateFactory(DeviceKind kind);
		public delegate void StateCallback(IMonitor monitor);

		public StateFactory Factory;
		public StateCallback Releaser;
		private DownloadSession.IDownloadSessionHost host;
		private IMonitor device;
		private EventHandler changed;

		public LiveSession(DownloadSession session, DownloadSession.IDownloadSessionHost host)
		{
			this.host = host;
		}

		public IMonitor Device
		{
			get { return this.device; }
		}

		public EventHandler GetChangedHandler()
		{
			return this.changed;
		}

		public void SetChangedHandler(EventHandler handler)
		{
			this.changed = handler;
		}

		private void RaiseChanged()
		{
			EventHandler handler = this.changed;
			if (handler != null && this.device != null)
			{
				handler(this, new ValueEventArgs(new object[] { this.device.Connection.Item, (ushort)0 }));
			}
		}

		public DownloadSession.DownloadStatus Connect(DeviceKind kind)
		{
			if (this.device == null && this.Factory != null)
			{
				this.device = this.Factory(kind);
				this.RaiseChanged();
			}
			return this.device != null ? DownloadSession.DownloadStatus.CM_SUCCESS : DownloadSession.DownloadStatus.CM_INTERFACE_NOT_FOUND;
		}

		public DownloadSession.DownloadStatus CurrentId()
		{
			this.RaiseChanged();
			if (this.Releaser != null)
			{
				this.Releaser(this.device);
			}
			this.device = null;
			return DownloadSession.DownloadStatus.CM_SUCCESS;
		}

		public DownloadSession.DownloadStatus ReadCard(ref DataHeader header)
		{
			if (this.device == null)
			{
				return DownloadSession.DownloadStatus.CM_INTERFACE_NOT_FOUND;
			}
			// An interface lent before its watch's first pass has no reader yet: its steps are
			// tried here, as the watch tries them.
			if (this.device.Info() == null)
			{
				this.device.Connection.TryHandshakes();
			}
			return this.device.Info() != null && this.device.Info().TryReadLicense(ref header, 1000) ? DownloadSession.DownloadStatus.CM_SUCCESS : DownloadSession.DownloadStatus.CM_NOT_FOUND;
		}

		public void HandleSessionChanged(object terminal)
		{
		}

		public void HandleSessionClosed(object terminal)
		{
			this.CurrentId();
		}

		public DownloadSession.DownloadStatus Start2() { return this.host.Start2(); }
		public DownloadSession.DownloadStatus Standby(uint value) { return this.host.Standby(value); }
		public DownloadSession.DownloadStatus Stop() { return this.host.Stop(); }
		public DownloadSession.DownloadStatus Authenticate(RequestHeader header) { return this.host.Authenticate(header); }
		public DownloadSession.DownloadStatus GetActiveTasks() { return this.host.GetActiveTasks(); }
		public DownloadSession.DownloadStatus Database() { return this.host.Database(); }
		public DownloadSession.DownloadStatus IsRunning() { return this.host.IsRunning(); }
		public DownloadSession.DownloadStatus Transmit(Reserved value) { return this.host.Transmit(value); }
		public DownloadSession.DownloadStatus ListFiles(ref List<DownloadSession.SessionItem> items) { return this.host.ListFiles(ref items); }
		public DownloadSession.DownloadStatus StopEvent() { return this.host.StopEvent(); }
		public DownloadSession.DownloadStatus BuildMutexSecurity() { return this.host.BuildMutexSecurity(); }
		public DownloadSession.DownloadStatus Identify() { return this.host.Identify(); }
		public DownloadSession.DownloadStatus Send(FileRecord record) { return this.host.Send(record); }
		public DownloadSession.DownloadStatus SendRaw(FileRecord record) { return this.host.SendRaw(record); }
		public DownloadSession.DownloadStatus IsPresent(out bool value) { return this.host.IsPresent(out value); }
		public DownloadSession.DownloadStatus IsReady(out bool value) { return this.host.IsReady(out value); }
		public DownloadSession.DownloadStatus TryCheckPin(string pin, out bool value) { return this.host.TryCheckPin(pin, out value); }
		public DownloadSession.DownloadStatus LocalizeText(string text) { return this.host.LocalizeText(text); }
		public DownloadSession.DownloadStatus Unlock() { return this.host.Unlock(); }
		public DownloadSession.DownloadStatus ReadCounter(out ushort value) { return this.host.ReadCounter(out value); }
		public DownloadSession.DownloadStatus ReadStatusWord(out ushort value) { return this.host.ReadStatusWord(out value); }
		public DownloadSession.DownloadStatus ReadFlags() { return this.host.ReadFlags(); }
	}
}
