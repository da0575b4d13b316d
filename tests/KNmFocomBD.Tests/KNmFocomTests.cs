/*
 * Exercises each KNmFocom call against the in-process ServidorKNmFocom. Every test first logs in
 * through Conectar and then checks return codes, the out values and the tab-separated UTF-8
 * packets. xUnit builds a new KNmFocomTests for each test, so g_host opens port 8091 before each
 * test and Dispose closes it afterwards. The server keeps one static SQLite connection, so tables
 * and rows written by one test are still there for later tests in the same process, even after a
 * host is closed and reopened.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmFocomWCF;
using Xunit;

namespace KNmFocomBD.Tests
{
    /// <summary>
    /// Cada trabajo de KNmFocom contra el sustituto del servidor de aplicaciones (stubs/KNmFocomWCF).
    /// </summary>
    public class KNmFocomTests : IDisposable
    {
        ServiceHost g_host = ServidorKNmFocom.AbrirServidor(8091);

        object g_owner;
        object g_dataOUT;
        string g_txtError;

        /// <summary>
        /// Closes whatever host g_host holds at that moment, including one that a test reopened.
        /// </summary>
        public void Dispose()
        {
            g_host.Close();
        }

        /// <summary>
        /// The server answers a good login by echoing the user name, which is what the second
        /// assertion checks.
        /// </summary>
        KNmFocom Conectar()
        {
            KNmFocom lFocom = new KNmFocom();
            lFocom.Set_Appserver("localhost:8091", "KNmFocomWCF");
            Assert.Equal(0, lFocom.ProgramLogin(new object[] { "ana", "clave" }, out g_dataOUT, out g_txtError));
            Assert.Equal(new object[] { "ana" }, g_dataOUT);
            return lFocom;
        }

        /// <summary>
        /// Packets are UTF-8 text: column names on the first line, then one row per line, with
        /// values separated by tabs.
        /// </summary>
        static byte[] Paquete(string pTexto)
        {
            return Encoding.UTF8.GetBytes(pTexto);
        }

        static string Texto(object pPaquete)
        {
            return Encoding.UTF8.GetString((byte[])pPaquete);
        }

        [Fact]
        public void ProgramLogin()
        {
            KNmFocom lConectado = Conectar();
            KNmFocom lFocom = new KNmFocom();
            lFocom.Set_Appserver("localhost:8091", "KNmFocomWCF");
            // An empty password is rejected with code 1 and a message, not with an exception.
            Assert.Equal(1, lFocom.ProgramLogin(new object[] { "ana", "" }, out g_dataOUT, out g_txtError));
            Assert.Equal("Usuario o clave inválidos", g_txtError);
            // Restarting the host ends lConectado's session, so logging in again is expected to
            // fail with code 1 and some error text.
            g_host.Close();
            g_host = ServidorKNmFocom.AbrirServidor(8091);
            Assert.Equal(1, lConectado.ProgramLogin(new object[] { "ana", "clave" }, out g_dataOUT, out g_txtError));
            Assert.NotEmpty(g_txtError);
        }

        [Fact]
        public void Generic()
        {
            KNmFocom lFocom = Conectar();
            Assert.Equal(2, lFocom.Generic(new object[] { "a", 5 }, out g_dataOUT));
            Assert.Equal(new object[] { "a", 5 }, g_dataOUT);
            // A lone DBNull is expected back as one empty string, with a count of 1.
            Assert.Equal(1, lFocom.Generic(DBNull.Value, out g_dataOUT));
            Assert.Equal(new object[] { "" }, g_dataOUT);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresaYActualizarSalidas()
        {
            KNmFocom lFocom = Conectar();
            lFocom.AsignaEmpresa(new object[] { "07" });
            lFocom.ActualizarSalidas("NMSALIDA");
            // SALIDAS is read back through EjecutarSQL, which drops the header row, so only the
            // inserted data row remains.
            Assert.Equal(0, lFocom.EjecutarSQL(new object[] { "select COD_PROG, USUARIO, EMPRESA from SALIDAS where COD_PROG = 'NMSALIDA'" }, out g_dataOUT, out g_txtError));
            Assert.Equal(new object[] { new object[] { "NMSALIDA", "ana", "07" } }, g_dataOUT);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            KNmFocom lFocom = Conectar();
            lFocom.EjecutarSQL(new object[] { "insert into PROGRAMAS values ('NMPATH', 'C:\\Kactus\\NmPath.exe')" }, out g_dataOUT, out g_txtError);
            // NMNADA has no row in PROGRAMAS, so its slot is expected to be an empty string rather
            // than null.
            lFocom.BuscarPathProgramaArreglo(new object[] { "NMPATH", "NMNADA" }, "", "", "ana", out g_dataOUT);
            Assert.Equal(new object[] { "C:\\Kactus\\NmPath.exe", "" }, g_dataOUT);
        }

        [Fact]
        public void GenerarRMT()
        {
            KNmFocom lFocom = Conectar();
            int lPrimero = lFocom.GenerarRMT(new object[] { "a" });
            // Each insert into RMT returns last_insert_rowid, so the second id is larger than the
            // first.
            Assert.True(lFocom.GenerarRMT(new object[] { "b" }) > lPrimero);
        }

        [Fact]
        public void EjecutarSQL()
        {
            KNmFocom lFocom = Conectar();
            Assert.Equal(0, lFocom.EjecutarSQL(new object[] { "select 1, 'x', null union all select 2, 'y', null" }, out g_dataOUT, out g_txtError));
            // SQLite returns integers as long, hence 1L, and NULL stays null.
            Assert.Equal(new object[] { new object[] { 1L, "x", null }, new object[] { 2L, "y", null } }, g_dataOUT);
            // A missing table is reported through code 1 and pStError instead of being thrown.
            Assert.Equal(1, lFocom.EjecutarSQL(new object[] { "select * from NADA" }, out g_dataOUT, out g_txtError));
            Assert.Contains("no such table: NADA", g_txtError);
        }

        [Fact]
        public void IAppServer()
        {
            KNmFocom lFocom = Conectar();
            object lParams = "";
            int lCuenta;
            lFocom.AS_Execute("", "create table CLIENTES (ID unique, NOMBRE)", ref lParams, ref g_owner);
            Assert.Contains("CLIENTES", ((string)lFocom.AS_GetProviderNames()).Split('\t'));

            // With no rejected rows the server returns null, which the test expects to reach the
            // client as DBNull.Value.
            Assert.Equal(DBNull.Value, lFocom.AS_ApplyUpdates("CLIENTES", Paquete("ID\tNOMBRE\n1\tAna\n2\tLuis"), -1, out lCuenta, ref g_owner));
            Assert.Equal(0, lCuenta);
            // Rows are inserted one at a time, so 3/Eva is stored while 1/Otra breaks UNIQUE on ID
            // and is counted as one error.
            object lErrores = lFocom.AS_ApplyUpdates("CLIENTES", Paquete("ID\tNOMBRE\n3\tEva\n1\tOtra"), -1, out lCuenta, ref g_owner);
            Assert.Equal(1, lCuenta);
            Assert.Contains("UNIQUE", Texto(lErrores));

            // The query uses limit 0, so the packet holds only the header line.
            Assert.Equal("ID\tNOMBRE", Texto(lFocom.AS_GetParams("CLIENTES", ref g_owner)));
            lParams = DBNull.Value;
            // A Count of 2 keeps the header plus two rows (Take(3)), so Eva, the third row, is
            // left out and RecsOut is 2.
            Assert.Equal("ID\tNOMBRE\n1\tAna\n2\tLuis", Texto(lFocom.AS_GetRecords("CLIENTES", 2, out lCuenta, 0, null, ref lParams, ref g_owner)));
            Assert.Equal(2, lCuenta);
            // The row packet becomes "where NOMBRE = ?" bound to Luis, which matches only row 2.
            Assert.Equal("ID\tNOMBRE\n2\tLuis", Texto(lFocom.AS_RowRequest("CLIENTES", Paquete("NOMBRE\nLuis"), 0, ref g_owner)));
            Assert.Equal("", lFocom.AS_DataRequest("CLIENTES", DBNull.Value));
        }

        [Fact]
        public void Reconexion()
        {
            KNmFocom lFocom = Conectar();
            object lParams = "";
            int lCuenta;
            g_host.Close();
            g_host = ServidorKNmFocom.AbrirServidor(8091);
            // A new server session has no user, and Validar rejects every call until a login, so
            // both assertions pass only if the client logs in again by itself. Count 0 keeps just
            // the header line, "ID".
            Assert.Equal("ID", Texto(lFocom.AS_GetRecords("", 0, out lCuenta, 0, "select 1 as ID", ref lParams, ref g_owner)));
            g_host.Close();
            g_host = ServidorKNmFocom.AbrirServidor(8091);
            Assert.Equal(0, lFocom.EjecutarSQL(new object[] { "select 1" }, out g_dataOUT, out g_txtError));
        }

        [Fact]
        public void Errores()
        {
            KNmFocom lFocom = Conectar();
            object lParams = "";
            int lCuenta;
            // The server fault for the missing table is expected to reach the caller as a
            // COMException that carries the SQLite message.
            Assert.Contains("no such table: NADA", Assert.Throws<COMException>(() => lFocom.AS_GetRecords("NADA", -1, out lCuenta, 0, "", ref lParams, ref g_owner)).Message);
            // A bare string passed instead of an object[] is expected to fail with a COMException
            // whose message names the cast error.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => lFocom.GenerarRMT("a")).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmFocom lFocom = Conectar();
            lFocom.Dispose();
            // Once disposed, the client is expected to throw instead of reconnecting.
            Assert.Throws<COMException>(() => lFocom.BuscarFechaServidor());
        }
    }
}
