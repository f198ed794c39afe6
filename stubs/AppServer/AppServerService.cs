// Stand-in for the Kactus application server: a plain in-memory implementation of the
// IKNmIcnfcWCF contract, enough for the bridge to run against it. Not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    public class AppServerService : IAppServerService
    {
        public static string Usuario;
        public static string Clave;

        static readonly Dictionary<string, List<object[]>> Proveedores = new Dictionary<string, List<object[]>>();
        static readonly Dictionary<string, object[]> Parametros = new Dictionary<string, object[]>();
        static int ultimoProceso;

        bool logueado;

        void Verificar()
        {
            if (!logueado)
                throw new FaultException("La sesión no ha iniciado: ejecute ProgramLogin primero");
        }

        static List<object[]> Tabla(string ProviderName)
        {
            List<object[]> tabla;
            if (!Proveedores.TryGetValue(ProviderName, out tabla))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return tabla;
        }

        static object Clave0(object fila)
        {
            return ((object[])fila)[0];
        }

        #region Login

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length == 2 && Equals(pDataIN[0], Usuario) && Equals(pDataIN[1], Clave))
            {
                logueado = true;
                pDataOUT = new object[] { Usuario };
                pStError = "";
                return 0;
            }

            pDataOUT = new object[0];
            pStError = "Usuario o contraseña incorrectos";
            return 1;
        }

        #endregion

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            ErrorCount = 0;
            lock (Proveedores)
            {
                if (!Proveedores.ContainsKey(ProviderName))
                    Proveedores[ProviderName] = new List<object[]>();

                foreach (object item in (Delta as object[]) ?? new object[0])
                {
                    if (item is object[])
                        Proveedores[ProviderName].Add((object[])item);
                    else
                        ErrorCount++;
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            lock (Proveedores)
            {
                List<object[]> tabla = Tabla(ProviderName);
                Parametros[ProviderName] = Params;
                object[] filas = tabla.Take(Count == -1 ? tabla.Count : Count).ToArray<object>();
                RecsOut = filas.Length;
                return filas;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            lock (Proveedores)
                return string.Join(",", Proveedores.Keys.OrderBy(k => k, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            lock (Proveedores)
            {
                object[] parametros;
                Parametros.TryGetValue(ProviderName, out parametros);
                return parametros;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            lock (Proveedores)
                return Tabla(ProviderName).FirstOrDefault(f => Equals(Clave0(f), Clave0(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            if (CommandText != "DELETE")
                throw new FaultException("Comando no soportado: " + CommandText);

            object clave = Clave0(Params);
            lock (Proveedores)
                Tabla(ProviderName).RemoveAll(f => Equals(Clave0(f), clave));
        }

        #endregion

        #region IKNmIcnfcWCF Members

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            Console.WriteLine("AsignaEmpresa: " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }

            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Verificar();
            pDataOut = new object[] { Interlocked.Increment(ref ultimoProceso) };
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Verificar();
            if (!(pDataIn[0] is int) || (int)pDataIn[0] < 1 || (int)pDataIn[0] > ultimoProceso)
            {
                pDataOut = new object[0];
                pStError = "Proceso desconocido: " + pDataIn[0];
                return 1;
            }

            pDataOut = new object[] { pDataIn[0], 100 };
            pStError = "";
            return 0;
        }

        #endregion
    }
}
