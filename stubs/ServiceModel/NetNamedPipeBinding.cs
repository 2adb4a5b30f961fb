// Stand-in for WCF's System.ServiceModel.NetNamedPipeBinding under Mono, compiled into
// IxbeVo.Communication only when not building on Windows. Mono's own NetNamedPipeBinding cannot
// open a client channel ("Channel type IDuplexSessionChannel is not supported"). This class keeps
// the type name and the net.pipe:// addresses (net.pipe://localhost/ixbevo.channel.application),
// but carries the messages over Mono's TCP transport (binary encoding) to and from
// net.tcp://127.0.0.1:PORT/same/path. PORT comes from the pipe's path: FNV-1a (32 bit) of the
// lower-cased path without its trailing slash, mapped into 20000-29999. The hash is the same in
// every process, so a service and its clients in different processes meet on the same port. The
// host part of the address is ignored, as a pipe is always local. A client whose pipe nobody
// listens on gets EndpointNotFoundException, as with WCF (here already from CreateChannel).
// Mono's TCP listener (6.8) checks each accepted connection against its list of accepted channels,
// reading TcpClient.Client.RemoteEndPoint of each; a channel that has just closed its TcpClient
// (Client is then null) but is not yet removed from that list makes this throw, and the new
// connection is dropped unanswered: its client waits for the preamble ack forever. With a new
// connection per call (WCFClientBase) this hit about one call in a few hundred. The listener here
// keeps that list empty, and a client's session opening waits at most the OpenTimeout.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IxbeVo.Communication
{
	public class NetNamedPipeBinding : CustomBinding
	{
		public NetNamedPipeBinding()
			: base(new BinaryMessageEncodingBindingElement(), new PipeOverTcpTransportBindingElement())
		{
		}

		/// <summary>Matches the net.pipe base addresses of a ServiceHost and the clients' addresses.</summary>
		public override string Scheme { get { return "net.pipe"; } }

		/// <summary>The port on 127.0.0.1 that stands for the pipe at the given address.</summary>
		public static int PortOf(Uri pipeUri)
		{
			string path = pipeUri.AbsolutePath.TrimEnd('/').ToLowerInvariant();
			uint hash = 2166136261;
			foreach (char c in path)
			{
				hash = (hash ^ c) * 16777619;
			}
			return 20000 + (int)(hash % 10000);
		}

		/// <summary>The TCP address on 127.0.0.1 that stands for the given net.pipe address.</summary>
		public static Uri ToTcpUri(Uri pipeUri)
		{
			return new UriBuilder("net.tcp", "127.0.0.1", PortOf(pipeUri), pipeUri.AbsolutePath).Uri;
		}

		/// <summary>
		/// Mono's TCP transport, sent to and listening at the TCP address of the pipe. Its Scheme
		/// stays "net.tcp", which Mono's TCP factory and listener check against the address.
		/// </summary>
		private sealed class PipeOverTcpTransportBindingElement : TcpTransportBindingElement
		{
			public PipeOverTcpTransportBindingElement() { }
			private PipeOverTcpTransportBindingElement(PipeOverTcpTransportBindingElement other) : base(other) { }

			public override BindingElement Clone()
			{
				return new PipeOverTcpTransportBindingElement(this);
			}

			public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
			{
				return new Factory<TChannel>(context.Binding, base.BuildChannelFactory<TChannel>(context));
			}

			public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
			{
				context.ListenUriBaseAddress = ToTcpUri(new Uri(context.ListenUriBaseAddress, context.ListenUriRelativeAddress ?? ""));
				context.ListenUriRelativeAddress = "";
				IChannelListener<TChannel> listener = base.BuildChannelListener<TChannel>(context);
				FieldInfo accepted = listener.GetType().GetField("accepted_channels", BindingFlags.Instance | BindingFlags.NonPublic);
				if (accepted != null && accepted.FieldType == typeof(SynchronizedCollection<TChannel>))
				{
					accepted.SetValue(listener, new NoChannels<TChannel>());
				}
				return listener;
			}
		}

		/// <summary>Stands for Mono's list of accepted channels; keeps nothing.</summary>
		private sealed class NoChannels<TChannel> : SynchronizedCollection<TChannel>
		{
			protected override void InsertItem(int index, TChannel item) { }
			protected override void SetItem(int index, TChannel item) { }
		}

		/// <summary>Mono's TCP channel factory, given the pipe's TCP address as the via.</summary>
		private sealed class Factory<TChannel> : ChannelFactoryBase<TChannel>
		{
			private readonly IChannelFactory<TChannel> inner;

			public Factory(IDefaultCommunicationTimeouts timeouts, IChannelFactory<TChannel> inner) : base(timeouts)
			{
				this.inner = inner;
			}

			protected override TChannel OnCreateChannel(EndpointAddress address, Uri via)
			{
				// Mono connects here, inside CreateChannel; a refused connection is reported as
				// WCF reports a pipe that nobody listens on.
				try
				{
					TChannel channel = this.inner.CreateChannel(address, ToTcpUri(via ?? address.Uri));
					// Mono reads the preamble ack without a timeout; Send/Receive set their own later.
					FieldInfo client = channel.GetType().GetField("client", BindingFlags.Instance | BindingFlags.NonPublic);
					if (client != null && client.GetValue(channel) is TcpClient tcp)
					{
						tcp.ReceiveTimeout = (int)Math.Min(int.MaxValue, this.DefaultOpenTimeout.TotalMilliseconds);
					}
					return channel;
				}
				catch (System.Net.Sockets.SocketException e)
				{
					throw new EndpointNotFoundException("There was no endpoint listening at " + address.Uri + ".", e);
				}
			}

			public override T GetProperty<T>() { return this.inner.GetProperty<T>() ?? base.GetProperty<T>(); }
			protected override void OnOpen(TimeSpan timeout) { this.inner.Open(timeout); }
			protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return this.inner.BeginOpen(timeout, callback, state); }
			protected override void OnEndOpen(IAsyncResult result) { this.inner.EndOpen(result); }
			protected override void OnClose(TimeSpan timeout) { base.OnClose(timeout); this.inner.Close(timeout); }
			protected override void OnAbort() { base.OnAbort(); this.inner.Abort(); }
		}
	}
}
