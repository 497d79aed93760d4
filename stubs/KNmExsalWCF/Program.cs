// Stand-in: el servidor de aplicaciones Kactus, que aqui no se consigue.
// Atiende el contrato IKNmExsalWCF por net.tcp, una sesion por cliente; todo en memoria, sin base de datos.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using KNmExsalBD.ServiceReference;

namespace KNmExsalWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IKNmExsalWCF
    {
        // Proveedores compartidos por todas las sesiones: sus registros y sus parametros
        private static readonly Dictionary<string, List<string>> registros = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, string> parametros = new Dictionary<string, string>();

        private string usuario;
        private string empresa;
        private readonly List<string> salidas = new List<string>();

        /// <summary>
        /// Abre el servidor en net.tcp://localhost:{port}/{instance}
        /// </summary>
        public static ServiceHost Abrir(int port, string instance)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmExsalWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/" + instance);
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug == null)
                host.Description.Behaviors.Add(debug = new ServiceDebugBehavior());
            debug.IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            string instance = args.Length > 1 ? args[1] : "KNmExsal";
            ServiceHost host = Abrir(port, instance);
            Console.WriteLine("Escuchando en net.tcp://localhost:" + port + "/" + instance + " (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("No hay login en la sesion");
        }

        private static string Texto(object valor)
        {
            byte[] bytes = valor as byte[];
            return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(valor);
        }

        private static string Lista(object[] items)
        {
            return items == null ? "" : string.Join(",", Array.ConvertAll(items, Texto));
        }

        private List<string> Proveedor(string nombre)
        {
            Sesion();
            List<string> lista;
            if (!registros.TryGetValue(nombre, out lista))
                registros[nombre] = lista = new List<string>();
            return lista;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (registros)
                Proveedor(ProviderName).Add(Texto(Delta));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (registros)
            {
                List<string> lista = Proveedor(ProviderName);
                List<string> salida = Count == -1 ? lista : lista.GetRange(0, Math.Min(Count, lista.Count));
                RecsOut = salida.Count;
                parametros[ProviderName] = Lista(Params);
                return string.Join("\n", salida);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Lista(Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (registros)
                return string.Join(",", registros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            string valor;
            lock (registros)
                return parametros.TryGetValue(ProviderName, out valor) ? valor : "";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (registros)
                return Proveedor(ProviderName).Find(r => r == Texto(Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            lock (registros)
                parametros[ProviderName] = Texto(Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Texto(pDataIN[0]);
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacio, login rechazado";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            List<object> salida = new List<object> { usuario, empresa };
            salida.AddRange(pDataIN);
            pDataOUT = salida.ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Codigo de programa vacio");
            salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)(pStTipUsua + "\\" + Texto(p) + ".exe " + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Texto(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            string sql = Texto(pDataIN[0]);
            if (sql == "")
            {
                pDataOUT = new object[0];
                pStError = "Sql vacio";
                return 1;
            }
            pDataOUT = new object[] { "Empresa " + empresa + ": " + sql };
            pStError = "";
            return 0;
        }
    }
}
