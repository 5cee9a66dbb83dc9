// Stand-in for the application server, which can't be had here: hosts KBpPreveWCFServicio at
// net.tcp://localhost:PORT/IKBpPreveWCF under Mono, with the three Mono mends a .NET client needs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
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
            // NetTcpBinding without security, less the transaction layer, so that the host's
            // listener is Mono's TCP listener itself.
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKBpPreveWCF), new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement()), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTiposConocidos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorDeErrores());
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                FieldInfo sesiones = dispatcher.Listener.GetType().GetField("accepted_channels", BindingFlags.NonPublic | BindingFlags.Instance);
                sesiones.SetValue(dispatcher.Listener, new SesionesSinGuardar());
            }
            Console.WriteLine("AppServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono's TCP listener asks each session it holds for its peer before it takes a new
    /// connection; a session whose client has just reset it throws there and the new connection is
    /// lost, so a client that reconnects at once after an abort waits out its timeout. The
    /// listener is given this list, which holds none; each session still ends on its own.
    /// </summary>
    class SesionesSinGuardar : SynchronizedCollection<IDuplexSessionChannel>
    {
        protected override void InsertItem(int index, IDuplexSessionChannel item)
        {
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
