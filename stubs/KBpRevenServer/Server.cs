// Plain stand-in for the application server, for running the bridge here: it speaks net.tcp to the
// bridge's WCF client on 127.0.0.1, one session a connection, and hands each call to its own
// KBpRevenService by the contract's OperationContract actions.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KBpRevenBD.ServiceReference;

namespace KBpRevenServer
{
    public static class Server
    {
        private const string Ns = "http://kactus";

        /// <summary>
        /// dotnet run -- &lt;port&gt; [idle seconds]
        /// </summary>
        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 takes a free one) and returns the port. A session that sends
        /// nothing for idleSeconds is aborted, as the real server aborts an inactive session.
        /// </summary>
        public static int Start(int port, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, idleSeconds)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client, int idleSeconds)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = idleSeconds * 1000;
                    // Preamble: version (2 bytes), mode (1), via (sized), known encoding (1), then end.
                    for (int record = stream.ReadByte(); record != 0x0C; record = stream.ReadByte())
                    {
                        if (record < 0) return;
                        // Record values are skipped unchecked, so any version, mode, via or
                        // encoding is accepted, while a WCF net.tcp listener checks them and
                        // answers an unsupported one with a fault record rather than the
                        // acknowledgement.
                        stream.ReadExactly(new byte[record == 0x00 ? 2 : record == 0x02 ? ReadSize(stream) : 1]);
                    }
                    stream.WriteByte(0x0B);
                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    KBpRevenService service = new KBpRevenService();
                    int next;
                    while ((next = stream.ReadByte()) == 0x06)
                    {
                        byte[] data = new byte[ReadSize(stream)];
                        stream.ReadExactly(data);
                        Message reply = Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(data), buffers));
                        ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, bytes.Count);
                        stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                    }
                    if (next == 0x07) stream.WriteByte(0x07);
                }
                catch (IOException)
                {
                    // Idle past the limit, or the client went away: the session is aborted, as the
                    // real server aborts an inactive one.
                    client.Client.Close(0);
                }
            }
        }

        private static Message Dispatch(KBpRevenService service, Message request)
        {
            MethodInfo method = typeof(IKBpRevenWCF).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            object[] args = new object[method.GetParameters().Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo p in method.GetParameters().Where(p => !p.IsOut))
            {
                args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
            }
            Message reply;
            try
            {
                if (service.User == null && method.Name != "ProgramLogin") throw new FaultException("Sesion no iniciada");
                object result = method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new ReplyBody(method, result, args));
            }
            catch (FaultException fault)
            {
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), fault.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            Console.WriteLine("{0}{1} {2} {3}", service.User, service.Company == null ? "" : "@" + service.Company,
                method.Name, string.Join(" ", args.OfType<string>()));
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        /// <summary>
        /// &lt;Op&gt;Response holding &lt;Op&gt;Result, then each out and ref parameter in order.
        /// </summary>
        private class ReplyBody : BodyWriter
        {
            private readonly MethodInfo method;
            private readonly object result;
            private readonly object[] args;

            public ReplyBody(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void)) Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                }
                writer.WriteEndElement();
            }
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new IOException("Connection closed");
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7) stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }
    }
}
