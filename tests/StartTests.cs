/*
 * Checks the API lifecycle. pDisposeAPI raises APIStopped once even when called twice and leaves
 * the cache and settings unusable, while pInitAPI reopens the company, raises APIStarted and
 * attaches the ERP event handlers again.
 */
using S50cBO18;
using System;
using Xunit;

namespace MSSSage50c.Tests
{
    public class StartTests : ERPTest
    {
        [Fact]
        public void StopReleasesTheAPIOnceAndASecondStartReopensTheCompany()
        {
            int iniciada = 0, terminada = 0;
            EventHandler aoIniciar = (o, e) => iniciada++, aoTerminar = (o, e) => terminada++;
            cSage50c.APIStarted += aoIniciar;
            cSage50c.APIStopped += aoTerminar;
            // The finally block detaches the static event handlers so these counters do not see
            // events from other tests.
            try
            {
                Assert.Same(cSage50c.SystemSettings.SystemInfo, cSage50c.parametosSettings);
                Assert.NotNull(cSage50c.DataManager);
                Assert.NotNull(cSage50c.PrintingManager);

                cSage50c.pDisposeAPI();
                cSage50c.pDisposeAPI();
                Assert.Equal(1, terminada);
                // After disposal these properties throw NullReferenceException instead of
                // returning null.
                Assert.Throws<NullReferenceException>(() => cSage50c.DSOCache);
                Assert.Throws<NullReferenceException>(() => cSage50c.parametosSettings);

                // Reopening reuses the same erp object as the cache, which Assert.Same checks.
                Assert.True(cSage50c.pInitAPI(empresa, out msg), msg);
                Assert.Equal(1, iniciada);
                Assert.Same(erp, cSage50c.DSOCache);
                // the handlers are registered again: a refusal through the ERP's events still arrives
                Assert.False(cSage50c.pCliente(Cliente("CLINOM", ""), vendedor, Versao, out msg));
                Assert.Equal("O nome da entidade não está preenchido.", msg);
            }
            finally
            {
                cSage50c.APIStarted -= aoIniciar;
                cSage50c.APIStopped -= aoTerminar;
            }
        }
    }
}
