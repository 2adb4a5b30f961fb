/*
 * Tests the communication library's WCF service and client bases, the WCF invoke extension, the
 * Thrift client base and the sub-process base, using small fixtures declared alongside the tests.
 * GreetService hosts GreetChannel on a named pipe and hands it one Greeter as its dependency, and
 * GreetClient calls it both synchronously and asynchronously. EchoProcessor answers EchoClient's
 * single hand-written call under a TThreadedServer, and SleepProcess runs the system sleep command
 * to test start, exit, restart and kill. The tests poll with WaitUntil or block on
 * ManualResetEvent with a timeout, so a hang fails the test instead of stalling it.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using IxbeVo.Communication;
using Thrift;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Xunit;

namespace IxbeVo.Communication.Tests
{
	[ServiceContract]
	public interface IGreetChannel
	{
		[OperationContract]
		string Greet(string name);
	}

	public sealed class Greeter
	{
		/// <summary>
		/// A mutable field, so a test can change what the service prepends through WithDependency
		/// and the next call sees the new prefix.
		/// </summary>
		public string Prefix = "hello ";
	}

	public sealed class GreetChannel : IGreetChannel, IWCFService<Greeter>
	{
		/// <summary>
		/// Greet dereferences this without a check, so it must be set before any call reaches the
		/// channel.
		/// </summary>
		public Greeter Dependency { get; set; }

		public string Greet(string name)
		{
			// The tests send null on purpose to raise a service-side error, which then reaches the
			// client as a FaultException.
			if (name == null) { throw new InvalidOperationException("no name"); }
			return Dependency.Prefix + name;
		}
	}

	public sealed class GreetService : WCFServiceBase<IGreetChannel, GreetChannel, Greeter>
	{
		private readonly Greeter _greeter = new Greeter();
		private readonly string _url;
		/// <summary>
		/// The default pipe is the one the first test's client dials; other tests pass their own
		/// address so they cannot clash with a service that is still closing.
		/// </summary>
		public GreetService(string url = "net.pipe://localhost/ixbevo.test.greet") { _url = url; }
		protected override string Url { get { return _url; } }
		/// <summary>
		/// One Greeter per service instance, so every call served by this service reads the same
		/// Prefix; the async check of "hi again" depends on this.
		/// </summary>
		protected override Greeter Dependency { get { return _greeter; } }
	}

	public sealed class GreetClient : WCFClientBase<IGreetChannel>
	{
		private readonly string _url;
		public GreetClient(string url) { _url = url; }
		protected override string Url { get { return _url; } }
	}

	/// <summary>A hand-written Thrift client and processor of one call, Echo(string) -> string.</summary>
	public sealed class EchoClient
	{
		private readonly TProtocol _protocol;
		public EchoClient(TProtocol protocol) { _protocol = protocol; }

		/// <summary>
		/// Writes a Call message with sequence id 1 that holds only the raw string, then flushes so
		/// the server sees it. It then reads the reply synchronously on the same protocol. With no
		/// struct or field framing, it only pairs with EchoProcessor's matching read and write
		/// order.
		/// </summary>
		public string Echo(string text)
		{
			_protocol.WriteMessageBegin(new TMessage("Echo", TMessageType.Call, 1));
			_protocol.WriteString(text);
			_protocol.WriteMessageEnd();
			_protocol.Transport.Flush();
			_protocol.ReadMessageBegin();
			var answer = _protocol.ReadString();
			_protocol.ReadMessageEnd();
			return answer;
		}
	}

	public sealed class EchoProcessor : TProcessor
	{
		/// <summary>
		/// Reads one call, then replies with the same name and sequence id and a body of "echo "
		/// plus the text, so "one" becomes "echo one". Returning true tells the server to keep
		/// serving the connection.
		/// </summary>
		public bool Process(TProtocol iprot, TProtocol oprot)
		{
			var message = iprot.ReadMessageBegin();
			var text = iprot.ReadString();
			iprot.ReadMessageEnd();
			oprot.WriteMessageBegin(new TMessage(message.Name, TMessageType.Reply, message.SeqID));
			oprot.WriteString("echo " + text);
			oprot.WriteMessageEnd();
			oprot.Transport.Flush();
			return true;
		}
	}

	public sealed class EchoThriftClient : ThriftClientBase<EchoClient>
	{
		/// <summary>
		/// Static and mutable, so the test's server binds the same port that Port reports to the
		/// client base.
		/// </summary>
		public static int ServerPort = 9190;
		protected override string Ip { get { return "127.0.0.1"; } }
		protected override int Port { get { return ServerPort; } }
		protected override EchoClient NewClient(TProtocol p) { return new EchoClient(p); }
	}

	public sealed class SleepProcess : SubProcessBase
	{
		private readonly bool _background;
		/// <summary>
		/// Each instance gets a GUID value of its own.
		/// </summary>
		private readonly string _guid = Guid.NewGuid().ToString();
		public SleepProcess(bool background) { _background = background; }
		protected override string GUID { get { return _guid; } }
		protected override string Name { get { return "sleep"; } }
		protected override string FileName { get { return "sleep"; } }
		protected override bool IsBackgroundService { get { return _background; } }
		/// <summary>
		/// Exposes the base's current Process so tests can compare identities across repeated
		/// starts and restarts.
		/// </summary>
		public Process Current { get { return _process; } }
	}

	public class CommunicationTests
	{
		/// <summary>
		/// Polls every 20 ms. It returns true as soon as the condition holds, and false once more
		/// than the limit has passed; the default 10000 ms allows about 500 polls.
		/// </summary>
		internal static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds) { return false; }
				Thread.Sleep(20);
			}
			return true;
		}

		[Fact]
		public void ServiceChannelGetsItsDependencyAndAnswersQueryAndQueryAsync()
		{
			using (var service = new GreetService())
			{
				service.Open();
				// Waits for IsOpen before the first query instead of assuming the service is ready
				// right after Open returns.
				Assert.True(WaitUntil(() => service.IsOpen));
				var client = new GreetClient("net.pipe://localhost/ixbevo.test.greet");

				string answer = null;
				Exception failure = null;
				// The second callback receives any exception, so failure staying null means the
				// call succeeded.
				client.Query(ch => answer = ch.Greet("reader"), e => failure = e);
				Assert.Null(failure);
				Assert.Equal("hello reader", answer);

				// Changing the prefix between calls and then expecting "hi again" shows that the
				// channel reads the service's single Greeter.
				service.WithDependency(greeter => greeter.Prefix = "hi ");
				var finished = new ManualResetEvent(false);
				string asyncAnswer = null;
				client.QueryAsync(ch => asyncAnswer = ch.Greet("again"), () => finished.Set(), e => failure = e);
				Assert.True(finished.WaitOne(10000));
				Assert.Equal("hi again", asyncAnswer);

				// A fault inside the service reaches the error callback, then the finally callback.
				finished.Reset();
				client.QueryAsync(ch => ch.Greet(null), () => finished.Set(), e => failure = e);
				Assert.True(finished.WaitOne(10000));
				Assert.IsAssignableFrom<FaultException>(failure);
			}
		}

		[Fact]
		public void ClientReportsTheErrorWhenNothingListens()
		{
			var client = new GreetClient("net.pipe://localhost/ixbevo.test.nobody");
			var failed = new ManualResetEvent(false);
			Exception failure = null;
			// This overload takes only an error callback, so that callback must set the event
			// itself.
			client.QueryAsync(ch => ch.Greet("x"), e => { failure = e; failed.Set(); });
			Assert.True(failed.WaitOne(30000));
			Assert.IsAssignableFrom<CommunicationException>(failure);
			// After the failure, the client's worker threads must drain to zero.
			Assert.True(WaitUntil(() => client.ThreadCount == 0));
		}

		[Fact]
		public void ExtensionAbortsAFailingProxyAndThrows()
		{
			// A pipe of its own: another test's service may still be closing on the usual one.
			const string url = "net.pipe://localhost/ixbevo.test.extension";
			using (var service = new GreetService(url))
			{
				service.Open();
				Assert.True(WaitUntil(() => service.IsOpen));
				// A plain ChannelFactory proxy, independent of GreetClient, so that Invoke is
				// tested on its own.
				var factory = new ChannelFactory<IGreetChannel>(new NetNamedPipeBinding(), new EndpointAddress(url));
				var proxy = factory.CreateChannel();
				Assert.Equal("hello x", WCFExtension.Invoke(proxy, p => p.Greet("x")));
				// The service's fault is a communication failure: the proxy is aborted and the
				// caller gets the fault.
				Assert.ThrowsAny<FaultException>(() => WCFExtension.Invoke(proxy, p => p.Greet(null)));
				// A WCF object that has been aborted reports Closed, not Faulted.
				Assert.Equal(CommunicationState.Closed, ((ICommunicationObject)proxy).State);
				var another = new ChannelFactory<IGreetChannel>(new NetNamedPipeBinding(), new EndpointAddress(url));
				// The same fault path through the Action overload, on a channel from a fresh
				// factory.
				Assert.ThrowsAny<FaultException>(() => WCFExtension.Invoke(another.CreateChannel(), p => { p.Greet(null); }));
			}
		}

		[Fact]
		public void ThriftClientCallsThroughItsSharedTransport()
		{
			var server = new TThreadedServer(new EchoProcessor(), new TServerSocket(EchoThriftClient.ServerPort));
			server.Start();
			try
			{
				var client = new EchoThriftClient();
				string first = null, second = null;
				Exception failure = null;
				// Two queries in a row must each get their own answer over the same client.
				client.Query(c => first = c.Echo("one"), e => failure = e);
				client.Query(c => second = c.Echo("two"), e => failure = e);
				Assert.Null(failure);
				Assert.Equal("echo one", first);
				Assert.Equal("echo two", second);
			}
			finally
			{
				// Stopping in finally frees ServerPort for the retry test, which expects nothing
				// to be listening there.
				server.Stop();
			}
		}

		[Fact]
		public void ThriftClientRetriesThenReportsRetryOut()
		{
			var client = new EchoThriftClient();
			Exception failure = null;
			var finallyCalls = 0;
			// Nothing listens on ServerPort here, so every attempt fails. After retrying, the
			// error callback gets an exception whose message is "Retry Out", and the finally
			// callback runs exactly once.
			client.Query(c => c.Echo("nobody"), () => finallyCalls++, e => failure = e);
			Assert.Equal("Retry Out", failure.Message);
			Assert.Equal(1, finallyCalls);
		}

		[Fact]
		public void SubProcessStartsAndReportsItsExit()
		{
			var process = new SleepProcess(false);
			var exited = new ManualResetEvent(false);
			// "1" is sleep's argument; the third callback fires on exit.
			process.Start("1", null, () => exited.Set());
			Assert.True(process.IsStarted);
			// Started once: a second Start only reports that it runs.
			var first = process.Current;
			var hasStarted = false;
			process.Start("1", () => hasStarted = true);
			Assert.True(hasStarted);
			Assert.Same(first, process.Current);
			// After the exit callback has fired, IsStarted must read false.
			Assert.True(exited.WaitOne(10000));
			Assert.False(process.IsStarted);
		}

		[Fact]
		public void BackgroundSubProcessRestartsUntilKilled()
		{
			var process = new SleepProcess(true);
			// A background process that sleeps 0.3 s exits quickly, so the base must start a new
			// Process, which makes Current change.
			process.Start("0.3");
			var first = process.Current;
			Assert.True(WaitUntil(() => process.Current != null && process.Current != first));
			var second = process.Current;
			var killed = false;
			// The callback runs before Kill returns, because killed is asserted immediately.
			process.Kill(() => killed = true);
			Assert.True(killed);
			Assert.True(second.WaitForExit(5000));
			// One sleep period passes, which is long enough for a revival to show if Kill had not
			// stopped it; Current must then be null.
			Thread.Sleep(300);
			Assert.Null(process.Current);

			// Started again after the kill, it revives itself again.
			process.Start("0.3");
			var third = process.Current;
			Assert.True(WaitUntil(() => process.Current != null && process.Current != third));
			// Kills the revived process so it does not outlive the test.
			process.Kill();
		}
	}
}
