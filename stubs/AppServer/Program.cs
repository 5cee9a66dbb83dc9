// Stand-in for the application server, which can't be had here: hosts KBpPreveWCFServicio at
// net.tcp://localhost:PORT/IKBpPreveWCF under Mono, with the two Mono mends a .NET client needs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using Mono.Data.Sqlite;
using KBpPreveBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (SqliteCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = "CREATE TABLE SALIDAS (COD_PROG, USUARIO, FECHA); CREATE TABLE PROGRAMAS (COD_PROG, PATH); CREATE TABLE ASIENTOS (RMT, EMPRESA);";
                comando.ExecuteNonQuery();
            }
            KBpPreveWCFServicio.Conexion = conexion;

            string direccion = "net.tcp://localhost:" + args[0] + "/IKBpPreveWCF";
            ServiceHost host = new ServiceHost(typeof(KBpPreveWCFServicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKBpPreveWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTiposConocidos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorDeErrores());
            host.Open();
            Console.WriteLine("AppServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono's formatter ignores [ServiceKnownType] on synchronous operations; this builds each
    /// serializer with the operation's own known types.
    /// </summary>
    class SerializadorConTiposConocidos : DataContractSerializerOperationBehavior
    {
        OperationDescription operacion;

        public SerializadorConTiposConocidos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }
    }

    /// <summary>
    /// A fault from Mono never reaches a .NET client unless built this way: SOAP 1.2 sender code,
    /// the addressing fault action and RelatesTo the request. Any error of the service, a
    /// database one too, goes back with its own message.
    /// </summary>
    class ManejadorDeErrores : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault contenido = MessageFault.CreateFault(new FaultCode("Sender", "http://www.w3.org/2003/05/soap-envelope"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, contenido, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }
}
