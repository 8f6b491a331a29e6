// Stand-in for the application server, not that server: it hosts IKBpModalWCF over net.tcp on
// localhost so that KBpModal can run against it. There is no database; each answer is computed
// from what the call received. It prints a line when it listens and one per call.
// Run: mono KBpModalServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KBpModalBD.ServiceReference;

namespace KBpModalServer
{
    /// <summary>
    /// One instance, and one login, per client channel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KBpModalService : IKBpModalWCF
    {
        private string user;
        private readonly List<string> providers = new List<string>();

        /// <summary>
        /// Prints the call; every operation but ProgramLogin needs a login on this session.
        /// </summary>
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && operation != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        private static string Show(object value)
        {
            var array = value as object[];
            if (array != null)
                return "{" + string.Join(", ", array.Select(Show)) + "}";
            return value == null ? "null" : Convert.ToString(value);
        }

        private void Use(string operation, string provider, params object[] args)
        {
            Call(operation, new object[] { provider }.Concat(args).ToArray());
            if (!providers.Contains(provider))
                providers.Add(provider);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                user = null;
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Use("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return ProviderName + ":" + CommandText;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Use("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Use("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Use("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Use("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Use("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }
    }

    /// <summary>
    /// Mono's host sends no fault that the client can match to its request; this one carries the
    /// exception's text and relates to the request's MessageId.
    /// </summary>
    public class FaultHandler : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = "net.tcp://localhost:" + args[0] + "/IKBpModalWCF";
            var host = new ServiceHost(typeof(KBpModalService));
            host.AddServiceEndpoint(typeof(IKBpModalWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Description.Behaviors.Add(new FaultHandler());
            host.Open();
            Console.WriteLine("Listening on " + address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
