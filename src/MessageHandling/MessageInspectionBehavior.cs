/*
 * Registers itself as the message inspector of any client endpoint it is added to, so every
 * request and reply of that client passes through it and has its action header written to the
 * console.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CFS_MVVM.MessageHandling
{
    // Inspects every message a client endpoint sends and receives, and prints its action.
    public class MessageInspectionBehavior : IEndpointBehavior, IClientMessageInspector
    {
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.ClientMessageInspectors.Add(this);
        }

        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            Console.WriteLine($"[*] Request: {request.Headers.Action}");
            // Whatever is returned here reaches AfterReceiveReply as correlationState; null
            // suffices because that method never reads it.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            Console.WriteLine($"[*] Reply: {reply.Headers.Action}");
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
