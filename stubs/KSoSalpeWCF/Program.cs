// Sustituto del servidor de aplicaciones IKSoSalpeWCF, se corre con Mono: `mono KSoSalpeWCF.exe PUERTO CERTIFICADO.pfx`.
// Publica el contrato en net.tcp://localhost:PUERTO/IKSoSalpeWCF con TLS, una instancia por sesión, imprime una línea
// por llamada y calcula cada respuesta de lo recibido: ingreso por usuario, proveedores guardados en memoria.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KSoSalpeBD.ServiceReference;

namespace KSoSalpeWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKSoSalpeWCF
    {
        static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();
        string usuario;
        object empresa;

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? "" + valor : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        void Llamada(string operacion, params object[] datos)
        {
            Console.WriteLine(operacion + " " + Texto(datos));
            if (usuario == null) { throw new FaultException("Sesión no iniciada"); }
        }

        static List<object> Filas(string nombre)
        {
            List<object> filas;
            if (!proveedores.TryGetValue(nombre, out filas)) { throw new FaultException("Proveedor " + nombre + " no existe"); }
            return filas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Texto(pDataIN));
            string user = "" + pDataIN[0];
            pDataOUT = new object[0];
            pStError = "Falta el usuario";
            if (user == "") { return 1; }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName)) { proveedores[ProviderName] = new List<object>(); }
                proveedores[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (proveedores)
            {
                object[] filas = Filas(ProviderName).Take(Count < 0 ? int.MaxValue : Count).ToArray();
                RecsOut = filas.Length;
                return filas;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (proveedores) { return string.Join(",", proveedores.Keys); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName);
            lock (proveedores) { return Filas(ProviderName).Count; }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params);
            Params = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(empresa + "/" + programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono ignora [ServiceKnownType] en operaciones sincrónicas: cada serializador recibe object[] como tipo conocido.
    class ConObjetos : DataContractSerializerOperationBehavior
    {
        public ConObjetos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Las respuestas de error de Mono no traen RelatesTo y el cliente no las reconoce: se copia el MessageId de la petición.
    class Relacion : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply.Headers.RelatesTo == null) { reply.Headers.RelatesTo = (UniqueId)correlationState; }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    static class Program
    {
        // Mono no implementa el ascenso a TLS de net.tcp: Main lo atiende en PUERTO con el certificado y Atender pasa
        // el preámbulo y luego lo descifrado al servicio, que escucha sin TLS en otro puerto local.
        static void Atender(TcpClient cliente, int interno, X509Certificate2 certificado)
        {
            NetworkStream red = cliente.GetStream();
            BinaryReader lector = new BinaryReader(red);
            MemoryStream preambulo = new MemoryStream();
            BinaryWriter copia = new BinaryWriter(preambulo);
            for (int tipo = red.ReadByte(); tipo != 9; tipo = red.ReadByte())
            {
                // versión 0, modo 1, vía 2 y codificación 3; sin pedido de TLS (9) se corta
                if (tipo < 0 || tipo > 3) { cliente.Close(); return; }
                copia.Write((byte)tipo);
                if (tipo == 0) { copia.Write(lector.ReadBytes(2)); }
                else if (tipo == 2) { copia.Write(lector.ReadString()); }
                else { copia.Write(lector.ReadByte()); }
            }
            lector.ReadString();
            red.WriteByte(10);
            SslStream seguro = new SslStream(red);
            seguro.AuthenticateAsServer(certificado);
            NetworkStream servicio = new TcpClient("127.0.0.1", interno).GetStream();
            servicio.Write(preambulo.ToArray(), 0, (int)preambulo.Length);
            new Thread(() => Copiar(servicio, seguro)).Start();
            Copiar(seguro, servicio);
        }

        // copia hasta que un lado cierra, y cierra el otro
        static void Copiar(Stream origen, Stream destino)
        {
            try { origen.CopyTo(destino); } catch (Exception) { }
            destino.Close();
        }

        static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + args[0] + "/IKSoSalpeWCF";
            X509Certificate2 certificado = new X509Certificate2(args[1], "");
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int interno = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            ServiceHost host = new ServiceHost(typeof(Servidor));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKSoSalpeWCF), new NetTcpBinding(SecurityMode.None), direccion, new Uri("net.tcp://127.0.0.1:" + interno + "/IKSoSalpeWCF"));
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new ConObjetos(operacion));
            }
            endpoint.Behaviors.Add(new Relacion());
            host.Open();
            TcpListener publico = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            publico.Start();
            Console.WriteLine("Escuchando en " + direccion);
            while (true)
            {
                TcpClient cliente = publico.AcceptTcpClient();
                new Thread(() =>
                {
                    try { Atender(cliente, interno, certificado); }
                    catch (Exception e) { Console.WriteLine("Conexión cortada: " + e.Message); cliente.Close(); }
                }).Start();
            }
        }
    }
}
