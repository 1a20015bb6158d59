/*
 * Drives KPnRdema against the in-process AppServer the way a COM caller would, checking return
 * codes, out and ref values, and the COMException that each failure has to become. All three test
 * classes are in the "AppServer" collection, so xUnit runs them one after another and they share
 * one AppServerHost on port 8741. The stub's provider rows and Salidas are static, so they pile up
 * across tests, and each test that writes rows uses a provider name of its own. Connect builds a
 * client, points it at a host and logs in. ReconnectTests run a second host on port 8742 and close
 * and reopen it to cut the client's session, which tests the relogin and the error texts.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KPnRdemaBD;
using Xunit;

namespace KPnRdemaBD.Tests
{
    /// <summary>Hosts the application server's stand-in in the test process, on loopback.</summary>
    public class AppServerHost : IDisposable
    {
        public const string Address = "net.tcp://127.0.0.1:8741/";
        public const string Service = "KPnRdemaWCF";
        /// <summary>
        /// The host starts when xUnit builds the collection fixture, once for the whole collection,
        /// and Dispose closes it after the last test.
        /// </summary>
        private readonly ServiceHost host = AppServer.AppServer.Start(Address + Service);

        /// <summary>
        /// The login code is discarded, so a refused login still yields a client.
        /// LostSession_RefusedLoginAgainIsComErrorWithTheServerText relies on the client keeping
        /// those credentials and retrying with them after the session is lost.
        /// </summary>
        public static KPnRdema Connect(string user, string password, string address = Address)
        {
            KPnRdema server = new KPnRdema();
            server.Set_Appserver(address, Service);
            object dataOut;
            string error;
            server.ProgramLogin(new object[] { user, password }, out dataOut, out error);
            return server;
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// Binds the collection name to the fixture. Each class marked [Collection("AppServer")] gets
    /// the same AppServerHost instance.
    /// </summary>
    [CollectionDefinition("AppServer")]
    public class AppServerCollection : ICollectionFixture<AppServerHost>
    {
    }

    /// <summary>One test a job, each as a COM caller would run it.</summary>
    [Collection("AppServer")]
    public class JobTests
    {
        [Fact]
        public void Connect_CallsFailBeforeSetAppserverAndReachTheServiceAfterIt()
        {
            using (KPnRdema server = new KPnRdema())
            {
                // Before Set_Appserver the call has nowhere to go, and the client must report that
                // as a COMException.
                Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "a" }));
                server.Set_Appserver(AppServerHost.Address, AppServerHost.Service);
                object dataOut;
                string error;
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            }
        }

        [Fact]
        public void ProgramLogin_ReturnsCodeOutDataAndErrorText()
        {
            using (KPnRdema server = new KPnRdema())
            {
                server.Set_Appserver(AppServerHost.Address, AppServerHost.Service);
                object dataOut;
                string error;
                Assert.Equal(0, server.ProgramLogin(new object[] { "maria", "clave" }, out dataOut, out error));
                Assert.Equal("maria", ((object[])dataOut)[0]);
                Assert.Equal("", error);

                Assert.Equal(1, server.ProgramLogin(new object[] { "maria", "" }, out dataOut, out error));
                Assert.Equal("Usuario o clave vacios", error);
                // Generic and AS_DataRequest send DBNull.Value as one empty string. Login data of
                // DBNull.Value must instead raise COMException and return no code.
                Assert.Throws<COMException>(() => server.ProgramLogin(DBNull.Value, out dataOut, out error));
            }
        }

        [Fact]
        public void MidasReads_GetRecordsProviderNamesAndParams()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                int errorCount, recsOut;
                object ownerData = null;
                object param = DBNull.Value;
                // Seeds three rows under LECTURAS. The stub appends to a static list, so this name
                // is kept to this test.
                server.AS_ApplyUpdates("LECTURAS", new object[] { "a", "b", "c" }, 0, out errorCount, ref ownerData);

                // A Count of 2 takes the first two of a, b, c in stored order, so recsOut is 2.
                Assert.Equal(new object[] { "a", "b" }, server.AS_GetRecords("LECTURAS", 2, out recsOut, 0, null, ref param, ref ownerData));
                Assert.Equal(2, recsOut);
                // param went in as DBNull.Value and has to come back as the empty string.
                Assert.Equal("", param);
                // The names come back as one comma-joined string. Contains is used because other
                // tests add providers to the shared host.
                Assert.Contains("LECTURAS", ((string)server.AS_GetProviderNames()).Split(','));

                // An object[] passed in an object slot is stored by provider and read back whole.
                // This relies on the known-type serializer behavior on both ends.
                object executeParams = new object[] { 7, "x" };
                server.AS_Execute("LECTURAS", "UPDATE", ref executeParams, ref ownerData);
                Assert.Equal(new object[] { 7, "x" }, server.AS_GetParams("LECTURAS", ref ownerData));
            }
        }

        [Fact]
        public void MidasWrites_ApplyUpdatesRowRequestAndDataRequest()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                int errorCount;
                object ownerData = null;
                // The stub returns null, and the client has to hand that back as DBNull.Value.
                Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("ESCRITURAS", new object[] { "x", "y", "x" }, 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);

                // Every stored row equal to "x" is returned, so the duplicate gives two copies and
                // "y" is left out.
                Assert.Equal(new object[] { "x", "x" }, server.AS_RowRequest("ESCRITURAS", "x", 0, ref ownerData));
                Assert.Equal(new object[] { 1, "z" }, server.AS_DataRequest("ESCRITURAS", new object[] { 1, "z" }));
                // DBNull.Value is sent as a one-element array holding "", and AS_DataRequest
                // echoes it.
                Assert.Equal(new object[] { "" }, server.AS_DataRequest("ESCRITURAS", DBNull.Value));

                // The server is busy past the call's timeout and applies the delta afterwards: the
                // timeout is reported and the delta is not sent a second time.
                object providers = typeof(AppServer.AppServer).GetField("Providers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                ((IContextChannel)typeof(KPnRdema).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromSeconds(1);
                // The main thread waits on this until the busy thread holds the lock. Without it,
                // the call could get the lock first and finish inside the timeout.
                ManualResetEvent held = new ManualResetEvent(false);
                // The thread holds the Providers lock for 2 s, past the 1 s OperationTimeout. The
                // server's AS_ApplyUpdates blocks on that same lock.
                Thread busy = new Thread(() => { lock (providers) { held.Set(); Thread.Sleep(2000); } });
                busy.Start();
                held.WaitOne();
                // The client timeout reaches the caller as a COMException.
                Assert.Throws<COMException>(() => server.AS_ApplyUpdates("ESCRITURAS", new object[] { "w" }, 0, out errorCount, ref ownerData));
                // After Join the lock is free, and the server call that was waiting adds "w".
                busy.Join();
                // Exactly one "w" is expected. If the client had resent the delta after the
                // timeout, the result would be {"w","w"}.
                Assert.Equal(new object[] { "w" }, server.AS_RowRequest("ESCRITURAS", "w", 0, ref ownerData));
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                // Allows a minute either way around the test's own clock, since the server shares
                // this machine.
                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void EjecutarSQL_RunsInTheSessionOfAsignaEmpresa()
        {
            using (KPnRdema server = AppServerHost.Connect("luis", "clave"))
            {
                server.AsignaEmpresa(new object[] { "EMP9" });
                object dataOut;
                string error;
                Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                // The stub echoes the session's user, its company and the SQL. The company set by
                // the earlier call only shows here if both calls ran in the same PerSession
                // instance.
                Assert.Equal(new object[] { "luis", "EMP9", "SELECT 1" }, dataOut);
            }
        }

        [Fact]
        public void Generic_SendsItsDataAndDBNullAsOneEmptyString()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                object dataOut;
                Assert.Equal(2, server.Generic(new object[] { 3, "b" }, out dataOut));
                Assert.Equal(new object[] { 3, "b" }, dataOut);
                // DBNull.Value becomes a single "", so the server counts 1.
                Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathAProgram()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                object dataOut;
                // The stub builds one path per name under its base directory, so only the endings
                // are checked.
                server.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "", "U", "ana", out dataOut);
                object[] paths = (object[])dataOut;
                Assert.Equal(2, paths.Length);
                Assert.EndsWith("NOMINA.exe", (string)paths[0]);
                Assert.EndsWith("CONTAB.exe", (string)paths[1]);
            }
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerCount()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                // The stub returns the number of items it was sent.
                Assert.Equal(3, server.GenerarRMT(new object[] { "r1", "r2", "r3" }));
            }
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                server.ActualizarSalidas("PRG42");
                // Salidas is a public static on the stub in this process, so the test reads it
                // directly.
                Assert.Contains("PRG42", AppServer.AppServer.Salidas);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KPnRdema server = AppServerHost.Connect("ana", "clave");
            // After Dispose, any call must fail as a COMException.
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }

    /// <summary>The error paths the jobs rest on.</summary>
    [Collection("AppServer")]
    public class ErrorTests
    {
        [Fact]
        public void ServerFault_BecomesComExceptionWithTheFaultText()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                int recsOut;
                object ownerData = null;
                object param = DBNull.Value;
                COMException e = Assert.Throws<COMException>(() => server.AS_GetRecords("NOEXISTE", -1, out recsOut, 0, "", ref param, ref ownerData));
                // The fault text becomes the exception message unchanged.
                Assert.Equal("Proveedor desconocido: NOEXISTE", e.Message);
            }
        }

        [Fact]
        public void OtherFailures_BecomeComExceptionWithTypeNameAndMessage()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                // A string where an object[] is expected fails in the client. The message is the
                // type's full name, two spaces, then the exception's own text.
                COMException e = Assert.Throws<COMException>(() => server.AsignaEmpresa("EMP9"));
                Assert.StartsWith("System.InvalidCastException  ", e.Message);
            }
        }

        [Fact]
        public void NonArrayData_ThrowsInvalidCastBeforeTheCall()
        {
            using (KPnRdema server = AppServerHost.Connect("ana", "clave"))
            {
                object dataOut;
                // Unlike AsignaEmpresa, these two let InvalidCastException through without
                // wrapping it.
                Assert.Throws<InvalidCastException>(() => server.AS_DataRequest("ESCRITURAS", "x"));
                Assert.Throws<InvalidCastException>(() => server.Generic("x", out dataOut));
            }
        }
    }

    /// <summary>A host of its own that is closed and opened again on the same address.</summary>
    [Collection("AppServer")]
    public class ReconnectTests : IDisposable
    {
        /// <summary>
        /// A port of its own, so closing this host leaves the shared host running.
        /// </summary>
        private const string Address = "net.tcp://127.0.0.1:8742/";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh host, and Dispose
        /// closes it.
        /// </summary>
        private ServiceHost host = AppServer.AppServer.Start(Address + AppServerHost.Service);

        /// <summary>
        /// Closing the host drops every PerSession instance, so the user and company are lost. The
        /// static Providers survive because the process keeps running.
        /// </summary>
        private void Restart()
        {
            host.Close();
            host = AppServer.AppServer.Start(Address + AppServerHost.Service);
        }

        public void Dispose()
        {
            host.Close();
        }

        [Fact]
        public void LostSession_RebuildsTheChannelAndLogsInAgain()
        {
            using (KPnRdema server = AppServerHost.Connect("pedro", "clave", Address))
            {
                int errorCount, recsOut;
                object ownerData = null;
                object param = DBNull.Value;
                server.AS_ApplyUpdates("RECONEXION", new object[] { "r" }, 0, out errorCount, ref ownerData);
                Restart();

                // The channel's session is gone, so this read succeeds only if the client rebuilds
                // the channel, logs in again and retries. The "r" row is still there because
                // Providers is static.
                Assert.Equal(new object[] { "r" }, server.AS_GetRecords("RECONEXION", -1, out recsOut, 0, "", ref param, ref ownerData));
                object dataOut;
                string error;
                Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                // The relogin used pedro's stored credentials, so the new session's user is pedro.
                Assert.Equal("pedro", ((object[])dataOut)[0]);
            }
        }

        [Fact]
        public void LostSession_WithoutRetryReportsTheInactivityText()
        {
            using (KPnRdema server = AppServerHost.Connect("pedro", "clave", Address))
            {
                Restart();
                COMException e = Assert.Throws<COMException>(() => server.AS_GetProviderNames());
                // For this call the client does not retry. It reports the type name followed
                // directly by the inactivity text, with no space between them.
                Assert.Equal("System.TimeoutException" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
            }
        }

        [Fact]
        public void LostSession_RefusedLoginAgainIsComErrorWithTheServerText()
        {
            // The empty password is refused at Connect, and the relogin after Restart is refused
            // the same way.
            using (KPnRdema server = AppServerHost.Connect("pedro", "", Address))
            {
                Restart();
                int recsOut;
                object ownerData = null;
                object param = DBNull.Value;
                COMException e = Assert.Throws<COMException>(() => server.AS_GetRecords("RECONEXION", -1, out recsOut, 0, "", ref param, ref ownerData));
                Assert.Equal("Usuario o clave vacios", e.Message);
            }
        }

        [Fact]
        public void ProgramLogin_WhileTheHostIsDownReturnsZeroWithTheExceptionText()
        {
            using (KPnRdema server = AppServerHost.Connect("pedro", "clave", Address))
            {
                // The host stays down for the login below.
                host.Close();
                object dataOut;
                string error;
                int code = server.ProgramLogin(new object[] { "pedro", "clave" }, out dataOut, out error);
                // The host is reopened before the asserts, so a failed assert does not skip it.
                host = AppServer.AppServer.Start(Address + AppServerHost.Service);
                // The login never reached the server, yet the code is 0 and only the error text
                // carries the exception.
                Assert.Equal(0, code);
                Assert.False(string.IsNullOrEmpty(error));
            }
        }
    }
}
