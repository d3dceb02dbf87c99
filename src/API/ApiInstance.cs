using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.ServiceModel;

namespace CFS_MVVM.API
{
    public sealed class ApiInstance
    {
        // instance code so i dont have to worry about constructing!
        private static ApiInstance? instance;

        public ServiceReference.FileServiceClient fileSvcClient;
        public ServiceReference.UserServiceClient userSvcClient;
        /// <summary>
        /// id from the last Login or SignUp call; it stays 0 until one of them returns.
        /// </summary>
        public long user_id;
        public static ApiInstance Instance
        {
            get
            {
                // construction happens only on the first get; every later get returns the same
                // object.
                if (instance == null)
                {
                    MemoryStream ms = new();
                    string hostname;
                    // the relative path resolves against the current working directory, and
                    // FileMode.Open throws if the file is missing, so the first read of Instance
                    // fails.
                    using (var fileStream = File.Open("remote.txt", FileMode.Open))
                    {
                        fileStream.CopyTo(ms); // i dont like this.
                    }
                    hostname = Encoding.ASCII.GetString(ms.ToArray()).Trim();

                    instance = new ApiInstance();
                    instance.fileSvcClient = new(ServiceReference.FileServiceClient.EndpointConfiguration.NetTcpBinding_IFileService, $"net.tcp://{hostname}/netTcp");
                    instance.fileSvcClient.Endpoint.EndpointBehaviors.Add(new CFS_MVVM.MessageHandling.MessageInspectionBehavior());

                    instance.userSvcClient = new(ServiceReference.UserServiceClient.EndpointConfiguration.NetTcpBinding_IUserService, $"net.tcp://{hostname}/netTcp");
                    instance.userSvcClient.Endpoint.EndpointBehaviors.Add(new CFS_MVVM.MessageHandling.MessageInspectionBehavior());
                }

                return instance;
            }
        }

        public async Task<long> Login(string username, string password)
        {
            if (userSvcClient == null)
            {
                // -2 marks a missing service client; LoginViewModel treats it as a service error.
                return -2;
            }
            user_id = await userSvcClient.LoginAsync(username, password);
            return user_id;
        }

        public async Task<string[]> GetCwd(long user_id)
        {
            if (fileSvcClient == null)
            {
                // hands back a one-entry array instead of throwing, so a caller listing files sees
                // the message as a name.
                return ["ERROR: FILE SERVICE REFERENCE IS NULL"];
            }
            return await fileSvcClient.GetFilesAsync(user_id);
        }

        public async Task<long> SignUp(string username, string password)
        {
            if (userSvcClient == null)
            {
                return -2;
            }
            user_id = await userSvcClient.SignUpAsync(username, password);
            return user_id;
        }

        public async Task<byte[]> DownloadFile(string fileIdentifier, long user_id)
        {
            if (fileSvcClient == null) throw new NullReferenceException($"uh oh, service reference not defined. I suck at programming.");
            return await fileSvcClient.DownloadFileAsync(fileIdentifier, user_id);
        }

        public async Task<ServiceReference.FileStatus> UploadFile(string fileIdentifier, byte[] contents)
        {
            if (fileSvcClient == null) throw new NullReferenceException($"uh oh, service reference not defined. I suck at programming.");
            // sends the stored user_id rather than taking one, unlike DownloadFile.
            return await fileSvcClient.UploadFileAsync(fileIdentifier, contents, user_id);
        }
    }
}
