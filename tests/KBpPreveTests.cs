using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace KBpPreveBD.Tests
{
    /// <summary>
    /// Each test works through its own KBpPreve, as a desktop client does, against the stand-in
    /// server, with its own tables.
    /// </summary>
    public class KBpPreveTests : IClassFixture<ServidorFixture>
    {
        readonly ServidorFixture servidor;

        public KBpPreveTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        KBpPreve Conectar()
        {
            KBpPreve kbp = new KBpPreve();
            kbp.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            return kbp;
        }

        static void Ejecutar(KBpPreve kbp, params object[] sqlYValores)
        {
            // The first element is the SQL and the rest bind to @p0, @p1, … in order; statements
            // that return no rows, such as CREATE or INSERT, still answer 0 with an empty error.
            Assert.Equal(0, kbp.EjecutarSQL(sqlYValores, out _, out string error));
            Assert.Equal("", error);
        }

        static object[] Leer(KBpPreve kbp, string sql, params object[] valores)
        {
            object parametros = valores, duenio = null;
            return (object[])kbp.AS_GetRecords("", -1, out _, 0, sql, ref parametros, ref duenio);
        }

        [Fact]
        public void ProgramLogin_AnswersTheUserAndRefusesAnEmptyPassword()
        {
            using KBpPreve kbp = new KBpPreve();
            kbp.Set_Appserver("localhost", servidor.Puerto);

            Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, kbp.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void GenerarRMT_StoresEachItemWithTheAssignedCompany()
        {
            using KBpPreve kbp = Conectar();
            kbp.AsignaEmpresa(new object[] { "EMP2" });

            Assert.Equal(2, kbp.GenerarRMT(new object[] { "R1", "R2" }));
            Assert.Equal(new object[] { new object[] { "R1", "EMP2" }, new object[] { "R2", "EMP2" } },
                Leer(kbp, "SELECT RMT, EMPRESA FROM ASIENTOS WHERE EMPRESA = @p0", "EMP2"));
        }

        [Fact]
        public void AS_GetProviderNames_ListsANewTable()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "CREATE TABLE NOMBRES3 (A)");

            Assert.Contains("NOMBRES3", (object[])kbp.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_GivesTheColumnNames()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "CREATE TABLE PARAMS4 (CODIGO, NOMBRE)");
            object duenio = null;

            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, kbp.AS_GetParams("PARAMS4", ref duenio));
        }

        [Fact]
        public void AS_GetRecords_ReadsAllFilteredOrCountedRows()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "CREATE TABLE LIBROS5 (ID, TITULO)");
            Ejecutar(kbp, "INSERT INTO LIBROS5 VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            object parametros = DBNull.Value, duenio = null;

            object[] todas = (object[])kbp.AS_GetRecords("LIBROS5", -1, out int cuantas, 0, null, ref parametros, ref duenio);
            Assert.Equal(3, todas.Length);
            Assert.Equal(3, cuantas);
            Assert.Equal("", parametros);

            parametros = new object[] { 1 };
            object[] filtradas = (object[])kbp.AS_GetRecords("LIBROS5", -1, out cuantas, 0, "SELECT * FROM LIBROS5 WHERE ID > @p0", ref parametros, ref duenio);
            Assert.Equal(new object[] { new object[] { 2L, "b" }, new object[] { 3L, "c" } }, filtradas);
            Assert.Equal(2, cuantas);
            Assert.Equal("", parametros);

            parametros = new object[] { 1 };
            // A Count of 1 stops the read after the first matching row, so only ID 2 comes back of
            // the two rows above 1.
            object[] una = (object[])kbp.AS_GetRecords("LIBROS5", 1, out cuantas, 0, "SELECT * FROM LIBROS5 WHERE ID > @p0", ref parametros, ref duenio);
            Assert.Equal(new object[] { new object[] { 2L, "b" } }, una);
            Assert.Equal(1, cuantas);
        }

        [Fact]
        public void AS_ApplyUpdates_SavesRowsAndReportsTheRefusedOne()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "CREATE TABLE PAGOS6 (ID, MONTO NOT NULL)");
            object duenio = null;

            object delta = new object[] { new object[] { 1, 10 }, new object[] { 2, 20 } };
            // Both rows are inserted in column order; with no refused row the server answers null,
            // which the test expects the client to give as DBNull.
            Assert.Equal(DBNull.Value, kbp.AS_ApplyUpdates("PAGOS6", delta, -1, out int errores, ref duenio));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1L, 10L }, new object[] { 2L, 20L } }, Leer(kbp, "SELECT * FROM PAGOS6"));

            delta = new object[] { new object[] { 3, null } };
            // A null MONTO breaks NOT NULL, so the row is counted and its SQLite message returned
            // instead of the call failing.
            object[] mensajes = (object[])kbp.AS_ApplyUpdates("PAGOS6", delta, -1, out errores, ref duenio);
            Assert.Equal(1, errores);
            Assert.Contains("NOT NULL", (string)Assert.Single(mensajes));

            // So many refused rows that the reply overflows the client's quota after the server
            // saved the good one; the batch must not be applied again.
            delta = new object[] { new object[] { 4, 40 } }.Concat(Enumerable.Repeat(new object[] { 5, null }, 1500)).ToArray();
            Assert.Throws<COMException>(() => kbp.AS_ApplyUpdates("PAGOS6", delta, -1, out errores, ref duenio));
            // PAGOS6 has no key, so a repeated batch would leave two rows with ID 4 here instead
            // of one.
            Assert.Equal(new object[] { new object[] { 4L } }, Leer(kbp, "SELECT ID FROM PAGOS6 WHERE ID = 4"));
        }

        [Fact]
        public void AS_Execute_GivesRowsAffectedAndReportsADatabaseError()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "CREATE TABLE CUENTAS7 (ID, ESTADO)");
            Ejecutar(kbp, "INSERT INTO CUENTAS7 VALUES (1, 'A'), (2, 'A')");
            object parametros = new object[] { "B" }, duenio = null;

            kbp.AS_Execute("CUENTAS7", "UPDATE CUENTAS7 SET ESTADO = @p0", ref parametros, ref duenio);
            Assert.Equal(2, parametros);

            COMException error = Assert.Throws<COMException>(() => kbp.AS_Execute("CUENTAS7", "UPDATE NINGUNA7 SET X = 1", ref parametros, ref duenio));
            Assert.Contains("no such table", error.Message);
            // The failed statement changed nothing, so the earlier update's single value B
            // remains.
            Assert.Equal(new object[] { new object[] { "B" } }, Leer(kbp, "SELECT DISTINCT ESTADO FROM CUENTAS7"));
        }

        [Fact]
        public void AS_DataRequest_GivesTheScalar()
        {
            using KBpPreve kbp = Conectar();

            // Data[0] is the SQL and the rest its values: 21 * 2 gives 42, an SQLite integer, so a
            // long.
            Assert.Equal(42L, kbp.AS_DataRequest("", new object[] { "SELECT @p0 * 2", 21 }));
        }

        [Fact]
        public void AS_RowRequest_GivesTheRowsOfThatKey()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "CREATE TABLE LINEAS9 (PEDIDO, PRODUCTO)");
            Ejecutar(kbp, "INSERT INTO LINEAS9 VALUES ('P1', 'x'), ('P2', 'y'), ('P1', 'z')");
            object duenio = null;

            // The key is compared with the table's first column, PEDIDO, so both P1 lines come
            // back and the P2 line does not.
            Assert.Equal(new object[] { new object[] { "P1", "x" }, new object[] { "P1", "z" } },
                kbp.AS_RowRequest("LINEAS9", "P1", 0, ref duenio));
        }

        [Fact]
        public void Generic_SendsDBNullAsAnEmptyStringAndArraysAsTheyAre()
        {
            using KBpPreve kbp = Conectar();

            Assert.Equal(1, kbp.Generic(DBNull.Value, out object datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(2, kbp.Generic(new object[] { 1, "dos" }, out datos));
            Assert.Equal(new object[] { 1, "dos" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_IsNow()
        {
            using KBpPreve kbp = Conectar();

            // Server and tests run on one machine, so a one-minute margin each way covers the
            // call's delay.
            Assert.InRange(kbp.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramForTheUser()
        {
            using KBpPreve kbp = Conectar();

            kbp.ActualizarSalidas("P1");
            Assert.Equal(new object[] { new object[] { "P1", "ana" } }, Leer(kbp, "SELECT COD_PROG, USUARIO FROM SALIDAS WHERE COD_PROG = @p0", "P1"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesThePathsInOrder()
        {
            using KBpPreve kbp = Conectar();
            Ejecutar(kbp, "INSERT INTO PROGRAMAS VALUES (@p0, @p1), (@p2, @p3)", "P13A", "/a", "P13B", "/b");

            kbp.BuscarPathProgramaArreglo(new object[] { "P13B", "P13X", "P13A" }, "", "", "", out object rutas);
            // The unknown code P13X has no row, so its place holds "" and the other paths keep the
            // order of the request.
            Assert.Equal(new object[] { "/b", "", "/a" }, rutas);
        }

        [Fact]
        public void EjecutarSQL_GivesTheRowsOrTheDatabaseError()
        {
            using KBpPreve kbp = Conectar();

            Assert.Equal(0, kbp.EjecutarSQL(new object[] { "SELECT @p0, 'b'", "a" }, out object filas, out string error));
            Assert.Equal(new object[] { new object[] { "a", "b" } }, filas);
            Assert.Equal(1, kbp.EjecutarSQL(new object[] { "SELEC 1" }, out filas, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[])filas);

            // A reply too large for the client drops the connection after the update ran; it must
            // not run again.
            Ejecutar(kbp, "CREATE TABLE SALDOS15 (SALDO)");
            Ejecutar(kbp, "INSERT INTO SALDOS15 VALUES (0)");
            // hex doubles each byte, so zeroblob(40000) comes back as an 80000-character string;
            // by the time the reply fails, the UPDATE has already run.
            Assert.Throws<COMException>(() => kbp.EjecutarSQL(new object[] { "UPDATE SALDOS15 SET SALDO = SALDO + 10 RETURNING hex(zeroblob(40000))" }, out _, out _));
            // 0 plus one run of +10 is 10; running the statement again would leave 20.
            Assert.Equal(new object[] { new object[] { 10L } }, Leer(kbp, "SELECT SALDO FROM SALDOS15"));
        }

        [Fact]
        public void AfterARestart_RetryingMembersLogInAgainAndOthersReportInactivity()
        {
            using KBpPreve reintenta = Conectar();
            KBpPreve noReintenta = Conectar();

            // Killing the server ends every session and drops the in-memory database; the new
            // process on the same port has only the three tables made at start.
            servidor.Detener();
            servidor.Iniciar();

            Assert.Equal(new object[] { "ASIENTOS", "PROGRAMAS", "SALIDAS" }, reintenta.AS_GetProviderNames());
            COMException error = Assert.Throws<COMException>(() => noReintenta.Generic(new object[] { 1 }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
        }

        [Fact]
        public void ProgramLogin_WithNoServerAnswersOneWithTheTransportText()
        {
            using KBpPreve kbp = new KBpPreve();
            kbp.Set_Appserver("localhost", ServidorFixture.PuertoLibre());

            Assert.Equal(1, kbp.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            // With nothing listening on the port, the test expects 1, datos set to 0 and the
            // transport's message in error.
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            KBpPreve kbp = Conectar();

            kbp.Dispose();
            Assert.Throws<COMException>(() => kbp.BuscarFechaServidor());
        }
    }
}
