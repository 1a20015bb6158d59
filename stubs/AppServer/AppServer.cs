// Stand-in for the application server, which can't be had here: a console program that hosts
// IKPnRdemaWCF over net.tcp on loopback and computes its answers from what it is sent or what
// earlier calls stored. There is no database behind it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KPnRdemaBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKPnRdemaWCF
    {
        // Provider rows and params, kept for the process; the codes given to ActualizarSalidas.
        private static readonly Dictionary<string, List<object>> Providers = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> ProviderParams = new Dictionary<string, object>();
        public static readonly List<string> Salidas = new List<string>();

        // What this session's client gave to ProgramLogin and AsignaEmpresa.
        private string user;
        private string company;

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8733/KPnRdemaWCF";
            Start(address);
            Console.WriteLine("Escuchando en " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(string address)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKPnRdemaWCF), new NetTcpBinding(SecurityMode.None), address));
            host.Open();
            return host;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0] as string;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string sql = pDataIN[0] as string;
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = new object[] { user, company, sql };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                {
                    Providers[ProviderName] = new List<object>();
                }
                Providers[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Rows(ProviderName);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_GetProviderNames()
        {
            lock (Providers)
            {
                return string.Join(",", Providers.Keys);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Providers)
            {
                ProviderParams[ProviderName] = Params;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
            {
                object stored;
                ProviderParams.TryGetValue(ProviderName, out stored);
                return stored;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows(ProviderName).Where(r => Equals(r, Row)).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            lock (Salidas)
            {
                Salidas.Add(pStCodProg);
            }
            Console.WriteLine("Salida: " + pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".exe")).ToArray();
        }

        private static object[] Rows(string ProviderName)
        {
            lock (Providers)
            {
                List<object> rows;
                if (!Providers.TryGetValue(ProviderName, out rows))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                return rows.ToArray();
            }
        }
    }
}
