/*
 * Runs a listener for collector devices: each accepted socket becomes a file upload session,
 * configured from the application's comm center paths and flags, and is run inside a SessionHost.
 * The constructor fills the device header and context record that describe this controller. Every
 * live host is kept in one shared list, guarded by a lock: hosts are added on accept, disposed and
 * removed when a host reports closing, and all disposed and cleared by Ready.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ApplicationConfig;
using App.Protocol;
using App.Remote;
using App.Usb;
using App.Commands;
using App.Messages;
using App.Files;
using App.Resources2;

namespace App.Monitoring{
	public class CollectorNetLink : ServerControllerBase{
		protected const int CommandId=240;
		public CollectorNetLink(){
			sessions=new List<SessionHost>();
			MessageHeader header=GetOptions();
			header.SetFirmware(FirmwareVersion.Unknown);
			header.SetKind(DeviceKind.CollectorGPRSv2);
			header.SetName(StringTable.CachedString754());
			// The header size field carries the command id, so it reads 240.
			header.SetSize((ushort)CommandId);
			header.SetFirmware(FirmwareVersion.Unknown);
			header.SetFlags(0u);
			SetOptions(header);
			ItemRecord record=GetContext();
			record.Kind=GetOptions().GetKind();
			record.Description=header.GetName();
			// The controller's context record starts out disabled, with an OK status.
			record.Enabled=false;
			record.Name=StringTable.GetString148();
			record.Status=IRemoteDevice.StateOk;
			SetContext(record);
		}
		#region 候选
		protected void Track(SessionHost host){
			try{
				lock(sessions){
					sessions.Add(host);
				}
			}catch{}
		}
		public void IsRunning(){
			try{
				lock(sessions){
					foreach(SessionHost host in sessions){
						host.Dispose();
					}
					sessions.Clear();
				}
			}catch{}
		}
		/// <summary>
		/// The sender must be a SessionHost, because it is cast and then disposed before it is
		/// removed from the list.
		/// </summary>
		protected void RaiseStateChanged(object sender,EventArgs e){
			try{
				lock(sessions){
					((SessionHost)sender).Dispose();
					sessions.Remove((SessionHost)sender);
				}
			}catch(Exception){}
		}
		#endregion
		List<SessionHost> sessions;
		protected override void ClientAccepted(ref Socket socket){
			RemoteEndpoint endpoint=new RemoteEndpoint(socket);
			FileUploadSession session=new FileUploadSession(endpoint);
			// Sessions start as Idle when ClearGuardusData is set, otherwise as Done.
			session.SetTransferResult(this.GetServer().ClearGuardusData?GprsCollector.ResultCode.Idle:GprsCollector.ResultCode.Done);
			session.SetEndpointName(GetOptions().GetName());
			session.SetSecondaryEnabled(this.GetServer().MakeDownloadCopy);
			session.StatusChanged=StateChanged;
			session.SetFilePath(this.GetServer().PathDownload);
			session.SetRemoteName(this.GetServer().PathDownloadCopy);
			session.SetRemotePath(this.GetServer().PathInvalid);
			session.SetSecondaryPath(this.GetServer().PathProgram);
			SessionHost host=new SessionHost();
			// The host is tracked before it runs, so a Ready call during the session still finds
			// it and disposes it.
			Track(host);
			host.SetClosedHandler(new EventHandler(this.RaiseStateChanged));
			host.Run(session);
		}
		/// <summary>
		/// 关闭连接。先关闭监听器，再强制关闭所有连接
		/// </summary>
		public override bool Ready(){
			bool result=base.Ready();
			// Ready returns the base result unchanged, after all hosts have been disposed and the
			// list cleared.
			this.IsRunning();
			return result;
		}
		/// <summary>
		/// 返回程序配置。
		/// </summary>
		protected new ApplicationConfig.CConfigCommCenter GetServer(){
			// The new modifier hides the base GetServer, so calls typed as this class read the
			// shared AppContext configuration.
			return AppContext.Get().CommCenter;
		}
	}
}
