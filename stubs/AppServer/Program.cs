// Stand-in for the Kactus application server: hosts AppServerService under Mono at
// net.tcp://localhost:PORT/IAppServerService. Usage: mono AppServer.exe PORT USER PASSWORD
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            AppServerService.Usuario = args[1];
            AppServerService.Clave = args[2];
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;

            string address = "net.tcp://localhost:" + args[0] + "/IAppServerService";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), binding, address);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
                operacion.Behaviors.Add(new Formato());

            host.Open();
            Console.WriteLine("AppServer escuchando en " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    #region Mono WCF

    /// <summary>
    /// Mono's formatter ignores [ServiceKnownType] and drops a FaultException's session:
    /// this one reads and writes each part knowing object[], and answers a fault as a fault message.
    /// </summary>
    class Formato : IOperationBehavior, IDispatchMessageFormatter
    {
        const string Ns = "http://kactus";
        static readonly Type[] Conocidos = { typeof(object[]) };
        OperationDescription operacion;

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Ns, Conocidos);
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            operacion = operationDescription;
            dispatchOperation.Formatter = this;
            dispatchOperation.Invoker = new Invocador(dispatchOperation.Invoker);
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(operacion.Name, Ns);
            MessagePartDescriptionCollection partes = operacion.Messages[0].Body.Parts;
            for (int i = 0; i < partes.Count; i++)
            {
                reader.MoveToContent();
                parameters[i] = Serializador(partes[i].Type, partes[i].Name).ReadObject(reader, false);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            if (result is FaultException)
                return Message.CreateMessage(messageVersion,
                    MessageFault.CreateFault(new FaultCode("Sender"), ((FaultException)result).Message),
                    "http://www.w3.org/2005/08/addressing/soap/fault");

            MessageDescription respuesta = operacion.Messages[1];
            return Message.CreateMessage(messageVersion, respuesta.Action, new Cuerpo(writer =>
            {
                writer.WriteStartElement(operacion.Name + "Response", Ns);
                if (respuesta.Body.ReturnValue != null && respuesta.Body.ReturnValue.Type != typeof(void))
                    Serializador(respuesta.Body.ReturnValue.Type, operacion.Name + "Result").WriteObject(writer, result);
                for (int i = 0; i < respuesta.Body.Parts.Count; i++)
                    Serializador(respuesta.Body.Parts[i].Type, respuesta.Body.Parts[i].Name).WriteObject(writer, parameters[i]);
                writer.WriteEndElement();
            }));
        }
    }

    class Cuerpo : BodyWriter
    {
        readonly Action<XmlDictionaryWriter> escribir;

        public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
        {
            this.escribir = escribir;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            escribir(writer);
        }
    }

    /// <summary>Hands a service method's FaultException to Formato as the result.</summary>
    class Invocador : IOperationInvoker
    {
        readonly IOperationInvoker interno;

        public Invocador(IOperationInvoker interno)
        {
            this.interno = interno;
        }

        public bool IsSynchronous { get { return true; } }

        public object[] AllocateInputs()
        {
            return interno.AllocateInputs();
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            try
            {
                return interno.Invoke(instance, inputs, out outputs);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                outputs = new object[0];
                return ex.InnerException;
            }
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            throw new NotSupportedException();
        }
    }

    #endregion
}
