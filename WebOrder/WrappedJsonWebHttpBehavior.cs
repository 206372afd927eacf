using System;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Transactions;
using System.Xml;

// webHttp for OrderService's wrapped JSON requests. Mono's own request formatter reads only the first
// argument of a wrapped body, and a body it can't read ends the whole process while it writes the fault.
// This one reads every named argument; an unreadable body is answered with a fault as an operation error is.
// Mono's listener also leaves an ambient transaction of its own on the thread that opens the host; it is
// cleared once the host is open, or the site's connections on that pool thread would enlist in it.
public class WrappedJsonWebHttpBehavior : WebHttpBehavior
{
    public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
    {
        base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
        endpointDispatcher.ChannelDispatcher.Host.Opened += (sender, e) => Transaction.Current = null;
    }

    protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
    {
        return new WrappedJsonRequestFormatter(operationDescription, base.GetRequestDispatchFormatter(operationDescription, endpoint));
    }
}

public class WrappedJsonWebHttpElement : BehaviorExtensionElement
{
    public override Type BehaviorType
    {
        get { return typeof(WrappedJsonWebHttpBehavior); }
    }

    protected override object CreateBehavior()
    {
        return new WrappedJsonWebHttpBehavior();
    }
}

public class WrappedJsonRequestFormatter : IDispatchMessageFormatter
{
    private MessagePartDescriptionCollection parts;
    private IDispatchMessageFormatter inner;

    public WrappedJsonRequestFormatter(OperationDescription operation, IDispatchMessageFormatter inner)
    {
        this.parts = operation.Messages[0].Body.Parts;
        this.inner = inner;
    }

    public void DeserializeRequest(Message message, object[] parameters)
    {
        try
        {
            object format;
            if (!message.Properties.TryGetValue(WebBodyFormatMessageProperty.Name, out format) || ((WebBodyFormatMessageProperty)format).Format != WebContentFormat.Json)
            {
                inner.DeserializeRequest(message, parameters);
                return;
            }
            if (parameters.Length == 0 || message.IsEmpty)
            {
                return;
            }
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement("root");
            while (reader.IsStartElement())
            {
                int index = parts.Count - 1;
                while (index >= 0 && parts[index].Name != reader.LocalName)
                {
                    index--;
                }
                if (index < 0)
                {
                    reader.Skip();
                    continue;
                }
                parameters[index] = new DataContractJsonSerializer(parts[index].Type, parts[index].Name).ReadObject(reader, false);
            }
        }
        catch (Exception ex)
        {
            // the dispatcher turns an operation's TargetInvocationException into a fault reply
            throw new TargetInvocationException(ex);
        }
    }

    public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
    {
        return inner.SerializeReply(messageVersion, parameters, result);
    }
}
