// The client side of the file service, in the shape dotnet-svcutil gives it, holding only what ApiInstance calls.
// The default actions (http://tempuri.org/IUserService/Login, ...) drop the Async suffix.
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;

namespace ServiceReference
{
    /// <summary>
    /// Enum values go on the wire by member name, so Success and Failure must keep the names the
    /// service writes.
    /// </summary>
    [DataContract(Name = "FileStatus")]
    public enum FileStatus
    {
        [EnumMember] Success,
        [EnumMember] Failure,
    }

    /// <summary>
    /// No namespace is set, so the default contract namespace applies; the service writes its
    /// replies in the same namespace, which it holds in Body.Ns.
    /// </summary>
    [ServiceContract]
    public interface IUserService
    {
        /// <summary>
        /// Both return the user id, or -1 when the service refuses the name or password.
        /// </summary>
        [OperationContract]
        Task<long> LoginAsync(string username, string password);

        [OperationContract]
        Task<long> SignUpAsync(string username, string password);
    }

    [ServiceContract]
    public interface IFileService
    {
        /// <summary>
        /// Parameter names become body element names, and the service looks up user_id,
        /// fileIdentifier and contents by exactly these names, so renaming one breaks the call.
        /// </summary>
        [OperationContract]
        Task<string[]> GetFilesAsync(long user_id);

        [OperationContract]
        Task<byte[]> DownloadFileAsync(string fileIdentifier, long user_id);

        /// <summary>
        /// The service reads contents back as base64 text before decoding it into bytes.
        /// </summary>
        [OperationContract]
        Task<FileStatus> UploadFileAsync(string fileIdentifier, byte[] contents, long user_id);
    }

    public partial class UserServiceClient : ClientBase<IUserService>, IUserService
    {
        public enum EndpointConfiguration { NetTcpBinding_IUserService }

        /// <summary>
        /// Both clients take their binding from NetTcp.GetBinding and their address from
        /// remoteAddress.
        /// </summary>
        public UserServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress)
            : base(NetTcp.GetBinding(), new EndpointAddress(remoteAddress)) { }

        /// <summary>
        /// Calls go through Channel, which ClientBase creates on first use; each task completes
        /// with the service's reply.
        /// </summary>
        public Task<long> LoginAsync(string username, string password) => Channel.LoginAsync(username, password);

        public Task<long> SignUpAsync(string username, string password) => Channel.SignUpAsync(username, password);
    }

    public partial class FileServiceClient : ClientBase<IFileService>, IFileService
    {
        public enum EndpointConfiguration { NetTcpBinding_IFileService }

        public FileServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress)
            : base(NetTcp.GetBinding(), new EndpointAddress(remoteAddress)) { }

        public Task<string[]> GetFilesAsync(long user_id) => Channel.GetFilesAsync(user_id);

        public Task<byte[]> DownloadFileAsync(string fileIdentifier, long user_id) => Channel.DownloadFileAsync(fileIdentifier, user_id);

        public Task<FileStatus> UploadFileAsync(string fileIdentifier, byte[] contents, long user_id) => Channel.UploadFileAsync(fileIdentifier, contents, user_id);
    }

    // The binding of both endpoints: no security, and size limits that let files through.
    static class NetTcp
    {
        /// <summary>
        /// A new binding is built on each call; the int.MaxValue limits and maximal reader quotas
        /// let a whole file travel in one message.
        /// </summary>
        public static Binding GetBinding() => new NetTcpBinding(SecurityMode.None)
        {
            MaxReceivedMessageSize = int.MaxValue,
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = XmlDictionaryReaderQuotas.Max,
        };
    }
}
