// Stand-in for the file service: not the real service, a small replacement that keeps users and files in memory.
// It speaks .NET Message Framing (net.tcp, duplex session) itself and encodes messages with the binary session encoder.
// Usage: dotnet run --project stubs/FileService -- [PORT]   (default 8090, on 127.0.0.1 only)
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;

XNamespace ns = Body.Ns;
var users = new Dictionary<string, (long Id, string Password)>();
var files = new Dictionary<long, Dictionary<string, byte[]>>();
var encoders = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory();
var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8090);
listener.Start();
Console.WriteLine($"File service stand-in listening on {listener.LocalEndpoint}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    client.NoDelay = true;
    _ = Task.Run(() =>
    {
        try { Serve(client.GetStream()); }
        catch (Exception e) { Console.WriteLine($"connection dropped: {e.Message}"); }
        finally { client.Close(); }
    });
}

// Reads framing records until the client goes away; a new preamble may follow an End on the same socket.
void Serve(NetworkStream stream)
{
    var reader = new BinaryReader(stream);
    var writer = new BinaryWriter(stream);
    MessageEncoder encoder = null;
    while (true)
    {
        switch (stream.ReadByte())
        {
            case -1: return;
            // Version, Mode, Via and Known Encoding are read and dropped here, whereas a real
            // net.tcp host checks them and answers an unsupported value with a Fault record.
            case 0x00: reader.ReadBytes(2); break;                       // Version
            case 0x01: case 0x03: reader.ReadByte(); break;              // Mode, Known Encoding
            case 0x02: reader.ReadString(); break;                       // Via
            case 0x0C: encoder = encoders.CreateSessionEncoder(); writer.Write((byte)0x0B); break;
            case 0x07: writer.Write((byte)0x07); break;                  // End
            case 0x06:                                                   // Sized Envelope
                var request = encoder.ReadMessage(new ArraySegment<byte>(reader.ReadBytes(reader.Read7BitEncodedInt())), buffers);
                var reply = encoder.WriteMessage(Handle(request), int.MaxValue, buffers);
                writer.Write((byte)0x06);
                writer.Write7BitEncodedInt(reply.Count);
                writer.Write(reply.Array, reply.Offset, reply.Count);
                break;
            // An unknown record ends the connection by exception with nothing sent back, unlike a
            // real host, which writes a Fault record before closing.
            case var record: throw new InvalidDataException($"unknown record 0x{record:X2}");
        }
    }
}

Message Handle(Message request)
{
    string action = request.Headers.Action, op = action[(action.LastIndexOf('/') + 1)..];
    var body = (XElement)XNode.ReadFrom(request.GetReaderAtBodyContents());
    string Arg(string name) => body.Element(ns + name)?.Value ?? "";
    long user = long.TryParse(Arg("user_id"), out var id) ? id : 0;
    Console.WriteLine(action);
    lock (users)
        return op switch
        {
            "SignUp" => Reply(request, op, SignUp(Arg("username"), Arg("password"))),
            "Login" => Reply(request, op, users.TryGetValue(Arg("username"), out var u) && Arg("password") != "" && Arg("password") == u.Password ? u.Id : -1L),
            "GetFiles" => Reply(request, op, files.TryGetValue(user, out var mine) ? mine.Keys.ToArray() : []),
            "UploadFile" => Reply(request, op, Upload(user, Arg("fileIdentifier"), Convert.FromBase64String(Arg("contents")))),
            "DownloadFile" => Reply(request, op, files.GetValueOrDefault(user)?.GetValueOrDefault(Arg("fileIdentifier"))),
            _ => throw new InvalidDataException($"unknown action {action}"),
        };
}

long SignUp(string username, string password)
{
    if (username == "" || users.ContainsKey(username)) return -1;
    long id = users.Count + 1;
    users[username] = (id, password);
    files[id] = new();
    return id;
}

FileStatus Upload(long user, string fileIdentifier, byte[] contents)
{
    if (!files.TryGetValue(user, out var mine)) return FileStatus.Failure;
    mine[fileIdentifier] = contents;
    return FileStatus.Success;
}

// <OpResponse><OpResult>result</OpResult></OpResponse>, related to the request.
Message Reply<T>(Message request, string op, T result)
{
    var reply = Message.CreateMessage(request.Version, request.Headers.Action + "Response", new Body(op, typeof(T), result));
    reply.Headers.RelatesTo = request.Headers.MessageId;
    return reply;
}

class Body(string op, Type type, object result) : BodyWriter(true)
{
    public const string Ns = "http://tempuri.org/";

    protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
    {
        writer.WriteStartElement(op + "Response", Ns);
        new DataContractSerializer(type, op + "Result", Ns).WriteObject(writer, result);
        writer.WriteEndElement();
    }
}

enum FileStatus { Success, Failure }
