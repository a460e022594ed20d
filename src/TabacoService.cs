/*
 * Windows service host. Main runs the service. OnStart builds an Empresa from the SqlServer,
 * SqlDB, SqlLogin, SqlPwd, WriteLog and DataMuda_v2 app settings and then calls RefreshConfig; a
 * missing WriteLog reads as false. OnStop calls StopProcesses only if OnStart got as far as
 * creating the Empresa.
 */
using System;
using System.Configuration;
using System.ServiceProcess;

namespace CalvaFen
{
    public class TabacoService : ServiceBase
    {
        private Empresa mEmpresa = null;

        public TabacoService()
        {
            this.ServiceName = "JalridorTabacoComSrv";
        }

        protected override void OnStart(string[] args)
        {
            var cfg = ConfigurationManager.AppSettings;
            this.mEmpresa = new Empresa(cfg["SqlServer"], cfg["SqlDB"], cfg["SqlLogin"], cfg["SqlPwd"],
                CalvaFenCommon.MainMod.drintbool(cfg["WriteLog"]), cfg["DataMuda_v2"]);
            this.mEmpresa.RefreshConfig();
        }

        protected override void OnStop()
        {
            if (this.mEmpresa != null)
            {
                this.mEmpresa.StopProcesses();
            }
        }

        public static void Main()
        {
            ServiceBase.Run(new TabacoService());
        }
    }
}
