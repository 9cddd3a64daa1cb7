// Stand-in for the application server, which can't be had here: it speaks just enough of net.tcp
// (duplex session framing, binary encoding, no security) to answer the contract IKNmPliduWCF
// through Service. Run: dotnet run --project stubs/AppServer -- PORT [IDLE_SECONDS]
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
using System.Threading.Tasks;
using System.Xml;
using KNmPliduBD.ServiceReference;

namespace AppServer
{
    public class Server
    {
        const string Ns = "http://kactus";
        static readonly BufferManager Buffers = BufferManager.CreateBufferManager(0, 0);
        readonly TcpListener listener;
        readonly int idleSeconds;

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free port); a connection that sends nothing for
        /// idleSeconds is closed (0: never).
        /// </summary>
        public Server(int port, int idleSeconds)
        {
            this.idleSeconds = idleSeconds;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        /// <summary>
        /// How long each reply waits after its operation has run; a test sets it to make a reply late.
        /// </summary>
        public static TimeSpan ReplyDelay { get; set; }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("Listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Reads the framing records of one connection, which is one session of the contract.
        /// </summary>
        void Serve(TcpClient client)
        {
            using (client)
            {
                client.ReceiveTimeout = idleSeconds * 1000;
                NetworkStream stream = client.GetStream();
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                Service service = new Service();
                try
                {
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00: // version: major, minor
                                Read(stream, 2);
                                break;
                            // The mode, encoding and via values are read and thrown away, so any
                            // value is accepted. A WCF net.tcp listener checks the via against its
                            // endpoints and the mode and encoding against its binding, and it
                            // answers a mismatch with a fault record.
                            case 0x01: // mode
                            case 0x03: // known encoding
                                Read(stream, 1);
                                break;
                            case 0x02: // via
                                Read(stream, ReadSize(stream));
                                break;
                            case 0x0C: // preamble end
                                stream.WriteByte(0x0B);
                                break;
                            case 0x06: // sized envelope
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), Buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(request, service, encoder.MessageVersion), int.MaxValue, Buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                break;
                            case 0x07: // end
                                stream.WriteByte(0x07);
                                return;
                            // Any other record type, such as an extensible encoding or an upgrade
                            // request, closes the connection here without sending a fault record.
                            default:
                                return;
                        }
                    }
                }
                catch (IOException)
                {
                    // Idle past the timeout, or the client went away.
                }
            }
        }

        static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return size;
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// Runs the contract operation named by the request's Action and builds its reply.
        /// </summary>
        static Message Dispatch(Message request, Service service, MessageVersion version)
        {
            // An Action that no operation of the contract carries makes First throw. The exception
            // is not an IOException, so it leaves Serve and the connection is dropped. A WCF
            // service host would answer with an ActionNotSupported fault.
            MethodInfo method = typeof(IKNmPliduWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            while (body.IsStartElement())
            {
                ParameterInfo parameter = parameters.First(p => p.Name == body.LocalName);
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            }
            Console.WriteLine(method.Name + "(" + string.Join(", ", args.Select(Show)) + ")");

            object result;
            try
            {
                if (method.Name != "ProgramLogin" && !service.LoggedIn)
                    throw new FaultException("Sesión no iniciada");
                result = method.Invoke(service, args);
                Thread.Sleep(ReplyDelay);
            }
            catch (Exception ex) when ((ex.InnerException ?? ex) is FaultException)
            {
                FaultException error = (FaultException)(ex.InnerException ?? ex);
                Message fault = Message.CreateMessage(version, error.Code, error.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
                fault.Headers.RelatesTo = request.Headers.MessageId;
                return fault;
            }

            Message reply = Message.CreateMessage(version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Body(writer =>
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo parameter in parameters.Where(p => p.ParameterType.IsByRef))
                    Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                writer.WriteEndElement();
            }));
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
