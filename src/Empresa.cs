using System;
using System.Timers;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

using JalridorComUtils;

using CalvaFenCommon;

namespace CalvaFen
{
    /// <summary>
    /// One instance serves one server and database pair with its own login, channels and timer.
    /// Nothing connects until RefreshConfig has run, because both Comunication_Interface fields are
    /// null before then and every ProcessaRegisto_ method calls through them.
    /// </summary>
    public class Empresa
    {
		/// <summary>
		/// True from the moment TimerTask passes both stop checks until the end of that pass. It
		/// stays false while the timer waits between passes and during the one-second retry loop
		/// driven by CheckServiceStop.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return mIsBusy;
			}
		}

		public string EmpresaKey
		{
			get
			{
				// Both parts are trimmed and upper-cased and then joined with no separator, so
				// server " srv1 " and database "emp0042" give "SRV1EMP0042". Spacing and letter
				// case therefore do not change the key.
				return string.Format("{0}{1}", this.mSqlServer.Trim().ToUpper(), this.mSqlDB.Trim().ToUpper());
			}
		}

		/// <summary>
		/// Sets mStop so the next TimerTask callback returns without re-arming the timer, then
		/// waits while a pass is running. The running pass is never interrupted; it is only given
		/// time to finish. The return value is false on every path.
		/// </summary>
		public bool StopProcesses()
		{
			bool retValue = false;
			// Raised before the wait so that a callback firing during the wait already sees it and
			// exits at its first check.
			this.mStop = true;

			// Aguarda que termine a thread actual
			if (this.mIsBusy)
			{
				int count = 0;
				// At most 15 sleeps of 1000 ms, so the method returns after about 15 seconds even
				// if mIsBusy is still true. A caller cannot tell from the return value whether the
				// pass actually ended.
				while (count < 15 && this.mIsBusy)
				{
					Thread.Sleep(1000);
					count++;
				}
			}


			return retValue;
		}

		private string Get_Message_Time_Long()
		{
			// Takes local now and asks Get_DateTime_Long to convert it to UTC, so every
			// Message_Time_Long field set from here reflects the moment the request object is
			// built, not the row's DataSys.
			return this.Get_DateTime_Long(DateTime.Now, true);
		}

		/// <summary>
		/// Formats a UTC timestamp as date, "T", time and a trailing "Z". Before the v2 switch it
		/// carries seconds only (…T14:05:09Z); once CheckV2 is true it adds milliseconds
		/// (…T14:05:09.123Z). Callers that already hold a UTC value pass toUTC false.
		/// </summary>
		private string Get_DateTime_Long(DateTime dateTime, bool toUTC)
		{
			string retValue = "";

			// Uses the machine's current time zone rules. A value whose Kind is already Utc is
			// returned unchanged by ToUniversalTime, so passing true for such a value does not
			// shift it twice.
			if (toUTC)
			{
				dateTime = TimeZone.CurrentTimeZone.ToUniversalTime(dateTime);
			}

			// The format is picked on each call, so the same row can get the short form before
			// mDataMuda_v2 and the long form after it without any restart.
			if (!this.CheckV2())
			{
				// The <@>, <#> and <$> tokens hold no format specifiers, so ToString copies them
				// literally and the Replace calls below turn them into '-', ':' and '.'. A literal
				// ':' inside a custom format would be replaced by the culture's time separator, so
				// the tokens keep the output the same under any culture.
				retValue = string.Format("{0}Z", dateTime.ToString("yyyy<@>MM<@>ddTHH<#>mm<#>ss"));
			}
			else
			{
				retValue = string.Format("{0}Z", dateTime.ToString("yyyy<@>MM<@>ddTHH<#>mm<#>ss<$>fff"));
			}

			// Order does not matter here because each token is distinct and none of the
			// replacement characters forms another token.
			retValue = retValue.Replace("<@>", "-");
			retValue = retValue.Replace("<#>", ":");
			retValue = retValue.Replace("<$>", ".");

			return retValue;
		}

		/// <summary>
		/// Key to OperationType map filled once in the constructor. The key is what callers look
		/// up; the first constructor argument is the code sent on the wire, which is why "RCL_I"
		/// and "RCL_D" both carry "RCL" but route differently. Looking up a key that is absent,
		/// including the empty string, throws KeyNotFoundException.
		/// </summary>
		private Dictionary<string, OperationType> mOpTypes = new Dictionary<string, OperationType>();
		/// <summary>
		/// Set only by RefreshConfig from the company's tax number in ParamGeral. While true,
		/// checkEOID replaces identifiers with fixed values. Nothing in this class resets it to
		/// false.
		/// </summary>
		private bool mTestes = false;
        /// <summary>
        /// Server, database, login and password are combined by MainMod.ConnStrManual every time a
        /// connection is built, so each method opens its own connection with the same credentials.
        /// </summary>
        private string mSqlServer = "";
        private string mSqlDB = "";
        private string mSqlLogin = "";
        private string mSqlPwd = "";

        /// <summary>
        /// Channel for OperationType entries whose Dentsu flag is false. It is created with the ID,
        /// the decrypted secret and the stored token, and gets an empty router endpoint.
        /// </summary>
        private Comunication_Interface mINCMcom = null;
        /// <summary>
        /// Channel for entries whose Dentsu flag is true. It also gets mDentsuRouterEndpoint, which
        /// the ProcessaRegisto_ methods pair with op.DentsuRouter.
        /// </summary>
        private Comunication_Interface mDentsuCom = null;
        

        /// <summary>
        /// Values loaded from the single Tbc_Config row. The secret fields hold the decrypted text
        /// after RefreshConfig, or the stored text when decryption throws.
        /// </summary>
        private String mINCM_ID = "";
        private String mINCMSecret = "";
        private string mINCMServiceEndpoint = "";
        private string mINCMAuthEndpoint = "";
        private string mINCMToken = "";
        
        private String mDentsu_ID = "";
        private String mDentsuSecret = "";
        private string mDentsuServiceEndpoint = "";
        private string mDentsuAuthEndpoint = "";
        private string mDentsuRouterEndpoint = "";
        private string mDentsuToken = "";
        
        /// <summary>
        /// Written only by TimerTask and read by IsBusy and StopProcesses from other threads, with
        /// no lock.
        /// </summary>
        private bool mIsBusy = false;
        /// <summary>
        /// One-shot timer created with period Timeout.Infinite. TimerTask disables it on entry and
        /// re-arms it with Change at the end, so callbacks of this timer never overlap.
        /// </summary>
        private System.Threading.Timer mCheckTasks = null;
        /// <summary>
        /// Checked once at the start of each TimerTask. RefreshConfig clears it again, which lets a
        /// stopped instance be restarted.
        /// </summary>
        private bool mStop = false;
        /// <summary>
        /// When true, Insert_ErrorLog also stores the raw request and response texts in
        /// Tbc_PedidosLog.
        /// </summary>
        private bool mWriteLog = false;
		/// <summary>
		/// Moment from which CheckV2 reports true and requests switch to their v2 types. MaxValue
		/// keeps v1 until the constructor stores the parsed value.
		/// </summary>
		private DateTime mDataMuda_v2 = DateTime.MaxValue;


        /// <summary>
        /// Stores connection settings and builds the operation table only; it neither opens a
        /// connection nor starts the timer. The switch date is parsed by MainMod.drdatetime from
        /// the text argument.
        /// </summary>
        public Empresa(string sqlServer, string sqlDB, string sqlLogin, string sqlPwd, bool writeLog, string dataMuda_v2)
        {
			this.mSqlServer = sqlServer;
			this.mSqlDB = sqlDB;
			this.mSqlLogin = sqlLogin;
			this.mSqlPwd = sqlPwd;
			this.mWriteLog = writeLog;
			this.mDataMuda_v2 = CalvaFenCommon.MainMod.drdatetime(dataMuda_v2);

			// Entries with a service path and both flags false go through mINCMcom, which receives
			// op.Endpoint as the path. Dictionary.Add throws on a repeated key, so each key
			// appears once.
			this.mOpTypes.Add("IDA",     new OperationType("IDA","id-issuer/services/unique-identifier/ui-deactivation", false, false));
			this.mOpTypes.Add("ISA",     new OperationType("ISA","id-issuer/services/unique-identifier/aggregated-level-ui-issuer", false, false));
			this.mOpTypes.Add("RUI",     new OperationType("RUI","id-issuer/services/unique-identifier/retrieve-ui", false, false));
            this.mOpTypes.Add("RCL_I",   new OperationType("RCL","id-issuer/services/unique-identifier/ui-recall", false, false));
			this.mOpTypes.Add("REO",     new OperationType("REO","id-issuer/services/economic-operator/id-code-issuer", false, false));
			this.mOpTypes.Add("IEO",     new OperationType("IEO","id-issuer/services/economic-operator/retrieve-id-code", false, false));
			this.mOpTypes.Add("CEO",     new OperationType("CEO","id-issuer/services/economic-operator/id-information-correction", false, false));
			this.mOpTypes.Add("DEO",     new OperationType("DEO","id-issuer/services/economic-operator/id-information-deregistration", false, false));
			this.mOpTypes.Add("RFA",     new OperationType("RFA","id-issuer/services/facility/id-code-issuer", false, false));
			this.mOpTypes.Add("CFA",     new OperationType("CFA","id-issuer/services/facility/id-information-correction", false, false));
			this.mOpTypes.Add("DFA",     new OperationType("DFA","id-issuer/services/facility/id-information-deregistration", false, false));
			// Entries with an empty path and both flags true go through mDentsuCom. The
			// ProcessaRegisto_ methods pass op.DentsuRouter with these, except
			// ProcessaRegisto_PedidosComposicao, which calls the two-argument overload.
			this.mOpTypes.Add("EPA",     new OperationType("EPA","", true, true));            
			this.mOpTypes.Add("EPR",     new OperationType("EPR","", true, true));
			this.mOpTypes.Add("EDP",     new OperationType("EDP","", true, true));
			this.mOpTypes.Add("ERP",     new OperationType("ERP","", true, true));
			this.mOpTypes.Add("EUD",     new OperationType("EUD","", true, true));
			this.mOpTypes.Add("EVR",     new OperationType("EVR","", true, true));
			this.mOpTypes.Add("EIV",     new OperationType("EIV","", true, true));
			this.mOpTypes.Add("EPO",     new OperationType("EPO","", true, true));
			// Same wire code as RCL_I on the other channel. ProcessaRegisto_Movimentos and
			// ProcessaRegisto_Recibos map their "RCL" rows here, while
			// ProcessaRegisto_PedidosComposicao maps its "RCL" rows to RCL_I.
			this.mOpTypes.Add("RCL_D",   new OperationType("RCL","", true, true));
			// TNE goes through mINCMcom and is only used by ProcessaRegisto_PedidosInf to fetch a
			// facility list.
			this.mOpTypes.Add("TNE",     new OperationType("TNE", "id-issuer/services/economic-operator/retrieve-eo-facility-list", false, false));
			this.mOpTypes.Add("EDX",     new OperationType("EDX", "", true, true));
		}

        /// <summary>
        /// Default form used to start polling: it reloads settings and starts a fresh timer.
        /// </summary>
        public void RefreshConfig()
        {
            this.RefreshConfig(true);
        }

		/// <summary>
		/// Reloads channel settings from the company database, decrypts secrets, rebuilds both
		/// Comunication_Interface objects, disposes any earlier timer and, when startTimer is true,
		/// starts a new one that fires immediately. Any failure is written to the event log and the
		/// instance keeps whatever fields were assigned before the failure; in that case no new
		/// timer is started.
		/// </summary>
		public void RefreshConfig(bool startTimer)
		{
			string codEmpresa = "";
			// DB de Configurações do Cliente
			SqlConnection cConfig = new SqlConnection();
			// Built from the four stored connection values, so changing them requires a new
			// Empresa.
			cConfig.ConnectionString = CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd);

			try
			{
				cConfig.Open();

				// Called right after Open with code "400" and its description, so it runs on every
				// refresh before any configuration is read.
				CalvaFenCommon.MainMod.Update_Tbc_Status(cConfig, null, "400", "Pedido mal formatado / Dados de entrada inválidos", 0);

				// Configurações
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = cConfig;
				// Only the first row is read. With no row, every channel field keeps its previous
				// value, which on a first call means the empty strings set at declaration.
				cmd.CommandText = "Select * from Tbc_Config";
				SqlDataReader rs = cmd.ExecuteReader();
				// Column values are converted with ToString, so a NULL column becomes an empty
				// string rather than null.
				if (rs.Read())
				{
					this.mINCM_ID = rs["INCMIdentificacao"].ToString();
					this.mINCMSecret = rs["INCMChave"].ToString();
					this.mINCMServiceEndpoint = rs["INCMEnderecoServico"].ToString();
					this.mINCMAuthEndpoint = rs["INCMEnderecoAutentica"].ToString();
					this.mINCMToken = rs["INCMToken"].ToString();
					this.mDentsu_ID = rs["DentsuIdentificacao"].ToString();
					this.mDentsuSecret = rs["DentsuChave"].ToString();
					this.mDentsuServiceEndpoint = rs["DentsuEnderecoServico"].ToString();
					this.mDentsuAuthEndpoint = rs["DentsuEnderecoAutentica"].ToString();
					this.mDentsuToken = rs["DentsuToken"].ToString();
					this.mDentsuRouterEndpoint = rs["DentsuEnderecoServicoRouter"].ToString();
				}
				rs.Close();


				// The tax number read here is used only for the test-mode check further down.
				cmd.CommandText = "Select ContribuinteEmpresa from ParamGeral";
				rs = cmd.ExecuteReader();

				if (rs.Read())
				{
					codEmpresa = rs["ContribuinteEmpresa"].ToString();
				}

				rs.Close();

				// The connection is closed before decryption, so the finally block's "use master"
				// branch runs only when an exception left the connection open.
				cmd.Dispose();
				cConfig.Close();
				cConfig.Dispose();

				// ######################### Decriptar Chaves
				CSSL mCSSL = new CSSL();

				// A failed decryption is ignored and the stored text is kept as the secret, so
				// plain text stored in the column still works.
				try
				{
					this.mINCMSecret = mCSSL.Decrypt(this.mINCMSecret, CalvaFenCommon.MainMod.bEnc);
				}
				catch { }

				try 
				{
					this.mDentsuSecret = mCSSL.Decrypt(this.mDentsuSecret, CalvaFenCommon.MainMod.bEnc);
				}
				catch { }

				// Exact string comparison against these tax numbers; any other number leaves
				// mTestes at its current value.
				if (codEmpresa.Equals("202050394") || codEmpresa.Equals("512042020") || codEmpresa.Equals("999999990"))
				{
					this.mTestes = true;
				}

				// The last argument is false for this channel and true for the other, and only the
				// other one receives a router endpoint.
				this.mINCMcom = new Comunication_Interface(this.mINCMServiceEndpoint, this.mINCMAuthEndpoint, "", this.mINCM_ID, this.mINCMSecret, this.mINCMToken, false);
				this.mDentsuCom = new Comunication_Interface(this.mDentsuServiceEndpoint, this.mDentsuAuthEndpoint, this.mDentsuRouterEndpoint, this.mDentsu_ID, this.mDentsuSecret, this.mDentsuToken, true);

				// Disposing the old timer first keeps a refresh from leaving two timers firing
				// TimerTask on the same instance.
				if (this.mCheckTasks != null)
				{
					this.mCheckTasks.Dispose();
				}

				// Cleared after the channels exist, so a callback that sees mStop false always
				// finds usable channels.
				this.mStop = false;

				if (startTimer)
				{
					// Created disabled and then started with a zero due time, which fires
					// TimerTask once at once; later firings come only from TimerTask's own Change
					// calls.
					this.mCheckTasks = new System.Threading.Timer(new TimerCallback(TimerTask), null, Timeout.Infinite, Timeout.Infinite);
					this.mCheckTasks.Change(0, Timeout.Infinite);
				}
			}
			catch(Exception ex)
			{
				// The log context carries server and login only; the password is not included.
				CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "RefreshConfig", string.Format("Init:{0}{1}", this.mSqlServer, this.mSqlLogin), EventLogEntryType.Error);
			}
			finally
			{
				// Activa novamente o MasterDB
				if (cConfig.State == System.Data.ConnectionState.Open)
				{
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = cConfig;
					cmd.CommandText = "use master";
					cmd.ExecuteNonQuery();
					cConfig.Close();
				}
			}
		}


		/// <summary>
		/// Turns finished movements that carry a follow-up event into new pending movements. Each
		/// distinct (Code, ProcVend_Evento2) among rows in Estado 'R' and ProcVend_Estado 'P' gets
		/// its source rows copied under a fresh GUID code with ProcVend_Evento2 as their event; the
		/// copies are then marked 'P' and the sources' ProcVend_Estado 'R'. Each group runs in its
		/// own transaction, so one failing group stops the loop but keeps groups committed before
		/// it.
		/// </summary>
		private void InsertRegistosTbc_Movimentos()
		{
			SqlConnection cWork = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd));
			// A second connection is needed because the reader on cWork stays open while the
			// inserts run; a SqlConnection without MARS cannot run another command while a reader
			// is open on it.
			SqlConnection cWork2 = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd));
			SqlTransaction trans = null;
			bool transStarted = false;


			try
			{
				cWork.Open();
				cWork2.Open();

				SqlCommand cmdSelect = new SqlCommand();
				cmdSelect.Connection = cWork;

				StringBuilder sbSqlSelect = new StringBuilder();
				sbSqlSelect.AppendLine("Select distinct Code, ProcVend_Evento2 from Tbc_Movimentos ");
				// Literal states: source movement finished ('R') and follow-up still pending
				// ('P').
				sbSqlSelect.AppendFormat("where Tbc_Movimentos.Estado='{0}' and Tbc_Movimentos.ProcVend_Estado='{1}'\r\n ", "R", "P");
				sbSqlSelect.AppendLine("and Tbc_Movimentos.ProcVend_Evento2<>'' ");
				sbSqlSelect.AppendLine("and ");
				// The CASE gates EDP rows on the success flag of their status: it returns
				// Tbc_Status.Sucesso for the row's Status, and 1 for every other event. An EDP row
				// whose status has Sucesso 0 gives 0 and is skipped; one with no Tbc_Status row
				// gives NULL, and NULL > 0 is not true, so it is skipped too.
				sbSqlSelect.AppendLine("(case Tbc_Movimentos.Evento");
				sbSqlSelect.AppendLine("When 'EDP' Then (Select Top 1 Sucesso from Tbc_Status Where Tbc_Status.Codigo = Tbc_Movimentos.Status) ");
				sbSqlSelect.AppendLine("Else 1");
				sbSqlSelect.AppendLine("End )> 0");
				cmdSelect.CommandText = sbSqlSelect.ToString();


				SqlDataReader rsSelect = cmdSelect.ExecuteReader();

				while (rsSelect.Read())
				{
					// insere a transação
					trans = cWork2.BeginTransaction();
					// Marks that a transaction is open but not committed, so the finally block
					// rolls it back only after a failure.
					transStarted = true;

					StringBuilder sbSqlInsert = new StringBuilder();
					sbSqlInsert.AppendLine("Insert Into Tbc_Movimentos (");
					sbSqlInsert.AppendLine("Estado, Evento, Code, ");
					sbSqlInsert.AppendLine("EO_ID, ");
					sbSqlInsert.AppendLine("F_ID, TB.Tipo, TB.Numero, TB.Ano, TipoUI, Leitura, ProdutoWEuroGest, Palete, EAN, CProduto, NumSerie, Lote, ");
					sbSqlInsert.AppendLine("EventoEstado, TipoDesactivacao, TipoDesactivacaoOutro, Status, Req_Status, ");
					sbSqlInsert.AppendLine("TB.Utilizador, DataSys, ProcVend_Estado, ProcVend_Evento2, Order_Number, Order_Date, ProductReturn, DocCorrecao, Recall_CODE, Recall_Motivo, Recall_MotivoOutro, EnviadoServer ");
					sbSqlInsert.AppendLine(") (");
					sbSqlInsert.AppendLine("Select ");
					// Copies start in the temporary state 'A' with a new code, and Status,
					// Req_Status, Recall and ProcVend fields cleared. Blank ProcVend fields keep
					// the copies from matching this method's select on a later pass.
					sbSqlInsert.AppendLine("'A',  ProcVend_Evento2, @CodeInsert, ");
					sbSqlInsert.AppendLine("TB.EO_ID, ");
					sbSqlInsert.AppendLine("TB.F_ID, TB.Tipo, TB.Numero, TB.Ano, TipoUI, Leitura, ProdutoWEuroGest, Palete, EAN, CProduto, NumSerie, Lote, ");
					sbSqlInsert.AppendLine("EventoEstado, TipoDesactivacao, TipoDesactivacaoOutro, '', '', ");
					sbSqlInsert.AppendLine("TB.Utilizador, GETDATE(), '', '', TB.Order_Number, TB.Order_Date, TB.ProductReturn, TB.DocCorrecao, '', '', '', 1 ");
					sbSqlInsert.AppendLine("from Tbc_Movimentos as TB ");
					// Same filter as the outer select, so only rows of this code that are still
					// waiting for their follow-up are copied.
					sbSqlInsert.AppendLine("where TB.Code = @Code and TB.Estado = 'R' and TB.ProcVend_Estado = 'P' and TB.ProcVend_Evento2 <> '' ");
					sbSqlInsert.AppendLine(") ");

					SqlCommand cmdInsert = new SqlCommand();
					cmdInsert.Connection = cWork2;
					cmdInsert.Transaction = trans;
					cmdInsert.CommandText = sbSqlInsert.ToString();

					cmdInsert.Parameters.Add("@Code", SqlDbType.VarChar, 40).Value = rsSelect["Code"].ToString();
					// One GUID per source code, so all rows copied from the same code share a new
					// code and are later sent together by ProcessaRegisto_Movimentos as one
					// request.
					cmdInsert.Parameters.Add("@CodeInsert", SqlDbType.VarChar, 40).Value = System.Guid.NewGuid().ToString();
					cmdInsert.ExecuteNonQuery();

					// Moves only the rows just inserted under @CodeInsert from 'A' to 'P', so rows
					// of other codes in 'A' are untouched.
					cmdInsert.CommandText = "Update Tbc_Movimentos set Estado='P' where Code= @CodeInsert and Estado='A'";
					cmdInsert.ExecuteNonQuery();

					// Closing the source's follow-up flag in the same transaction keeps the next
					// pass from copying the same rows again.
					cmdInsert.CommandText = "Update Tbc_Movimentos set ProcVend_Estado='R' where Code=@Code and ProcVend_Estado='P'";
					cmdInsert.ExecuteNonQuery();


					trans.Commit();
					transStarted = false;
				}

				rsSelect.Close();
			}
			catch (Exception ex)
			{
				MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "InsertRegistosTbcMovimentos", "Main", EventLogEntryType.Error);
			}
			finally
			{
				// trans holds only the latest group's transaction; earlier groups were already
				// committed, so at most one group is undone here.
				if (trans != null)
				{
					if (transStarted) {
						trans.Rollback();
					}
					trans.Dispose();
				}

				// Cleanup failures are swallowed so that closing cWork2 still runs even when
				// resetting cWork fails.
				if (cWork.State == System.Data.ConnectionState.Open)
				{
					try
					{
						// Activa novamente o MasterDB
						SqlCommand cmd = new SqlCommand();
						cmd.Connection = cWork;
						cmd.CommandText = "use master";
						cmd.ExecuteNonQuery();

						cWork.Close();
					}
					catch (Exception) { }
				}

				cWork.Dispose();

				if (cWork2.State == System.Data.ConnectionState.Open)
				{
					try
					{
						// Activa novamente o MasterDB
						SqlCommand cmd = new SqlCommand();
						cmd.Connection = cWork2;
						cmd.CommandText = "use master";
						cmd.ExecuteNonQuery();
						cWork2.Close();
					}
					catch { }
				}

				cWork2.Dispose();
			}
		}

		/// <summary>
		/// Creates payment (EPR) rows in Tbc_Recibos from customer documents in MovCliente, all in
		/// one transaction. The first statement covers receipts linked through Atribui to invoices
		/// that have movement rows, in both directions of the link; the second covers invoice types
		/// paid on issue, where receipt and invoice are the same document. Rows are inserted in the
		/// temporary state 'A' and then given Estado 'P' and a NEWID code, so a failure anywhere
		/// leaves no partial batch.
		/// </summary>
		private void InsertRegistosRecibos()
		{
			SqlConnection cWork = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd));
			SqlTransaction trans = null;
			bool transStarted = false;


			try
			{
				cWork.Open();

				StringBuilder sbInsert = new StringBuilder();
				sbInsert.AppendLine("Insert Into Tbc_Recibos ");
				sbInsert.AppendLine("(Estado,Evento,Code,EO_ID,Event_Time,Payment_Date,Payment_Type,Payment_Amount,Payment_Currency,Payment_Payer1,Payment_Payer2 ");
				sbInsert.AppendLine(",Payer_Name,Payer_Address,Payer_CountryReg,Payer_TAX_N,Payment_Recipient,Payment_Invoice,Invoice_Paid,Payment_Comment,REC_Tipo, ");
				sbInsert.AppendLine(" REC_Numero,REC_Ano,FAC_Tipo,FAC_Numero,FAC_Ano, Status, Req_Status, Recall_CODE, Recall_Motivo, Recall_MotivoOutro ) ");

				sbInsert.AppendLine("(Select Distinct");
				// Code is left blank on insert and filled with NEWID by the final update of this
				// transaction.
				sbInsert.AppendLine(" Estado = 'A',Evento = 'EPR',Code = ''");
				// The company's own operator ID is the one on the Tbc_RegistosEO row with an empty
				// EO_Cliente; with no such row the value is an empty string.
				sbInsert.AppendLine(" ,EO_ID = IsNull((Select top 1 Tbc_RegistosEO.EO_ID from Tbc_RegistosEO With (NoLock) where Tbc_RegistosEO.EO_Cliente = ''),'')");
				sbInsert.AppendLine(" ,Event_Time = MC.DataSys");
				sbInsert.AppendLine(" ,Payment_Date = MC.Data");
				// Maps the payment method's classification: 'TB' to '1'; 'CC', 'CD' and 'MB' to
				// '2'; 'NU' to '3'; anything else to '4'. A document without a PagaComo row gives
				// NULL, which fails every WHEN and lands on '4'.
				sbInsert.AppendLine(" ,Payment_Type =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When PagaComo.ClassificaSaft = 'TB' then '1'");
				sbInsert.AppendLine("    When PagaComo.ClassificaSaft = 'CC' or PagaComo.ClassificaSaft = 'CD'  or PagaComo.ClassificaSaft = 'MB' then '2'");
				sbInsert.AppendLine("    When PagaComo.ClassificaSaft = 'NU' then '3'");
				sbInsert.AppendLine(" Else '4'");
				sbInsert.AppendLine(" End)");
				sbInsert.AppendLine(" ,Payment_Amount = AT.Avalor");
				// Currency from the document's exchange code, defaulting to 'EUR' when there is no
				// Cambios row.
				sbInsert.AppendLine(" ,Payment_Currency = IsNull((Select top 1 Cambios.ISO4217 from Cambios With (NoLock)Where Cambios.Codigo = MC.Cambio),'EUR')");
				// TaxFreeUE = 1 gives '1' and anything else gives '0'. A document with no TabPais
				// row yields NULL in the comparison and therefore takes the ELSE branch, giving
				// '0'.
				sbInsert.AppendLine(" ,Payment_Payer1 = IsNull(");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 1 then '1'");
				sbInsert.AppendLine("    else '0'");
				sbInsert.AppendLine(" End),'1')");
				sbInsert.AppendLine(" ,Payment_Payer2 = TB.EO_ID");
				// Name, address, country and tax number are filled only when TaxFreeUE is 0;
				// otherwise they are blank and the payer is identified by Payment_Payer2 instead.
				sbInsert.AppendLine(" ,Payer_Name =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Descricao");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End)");
				sbInsert.AppendLine(" ,Payer_Address =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Morada + ' ' + MC.CodPostal + ' ' + MC.Local");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End )"); 
				sbInsert.AppendLine(" ,Payer_CountryReg =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Pais");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End )");
				sbInsert.AppendLine(" ,Payer_TAX_N =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Contribuinte");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End )");
				sbInsert.AppendLine(" ,Payment_Recipient = TB.EO_ID");
				sbInsert.AppendLine(" ,Payment_Invoice = '1'");
				// The invoice's official document number, taken from the MovCliente row on the
				// invoice side of the Atribui link.
				sbInsert.AppendLine(" ,Invoice_Paid = (Select  NumDocAT from MovCliente as FT Where FT.Tipo = AT.Tipo1 and FT.Numero=AT.Num1 and FT.Ano = AT.Ano1) ");
				sbInsert.AppendLine(" ,Payment_Comment = ''");
				sbInsert.AppendLine(" ,REC_Tipo = MC.Tipo,REC_Numero = MC.Numero,REC_Ano = MC.Ano");
				sbInsert.AppendLine(" ,FAC_Tipo = AT.Tipo1");
				sbInsert.AppendLine(" ,FAC_Numero = AT.Num1");
				sbInsert.AppendLine(" ,FAC_Ano = AT.Ano1");
				sbInsert.AppendLine(" ,Status = '', Req_Status = '', Recall_Code = '', Recall_Motivo = '', Recall_MotivoOutro = ''");
				sbInsert.AppendLine(" from MovCliente as MC");
				sbInsert.AppendLine(" Inner Join TabTipoMov With (NoLock)on(TabTipoMov.Codigo = MC.Tipo and TabTipoMov.Modulo = 'CL' and TabTipoMov.Recibo = 1)");
				sbInsert.AppendLine(" left outer Join PagaComo With(NoLock) on(PagaComo.Codigo = MC.PagaComo)");
				sbInsert.AppendLine(" left outer Join TabPais With(NoLock) on(TabPais.Codigo = MC.Pais)");
				// This whole line is a SQL line comment; AppendLine ends it with a newline, so it
				// does not swallow the join on the next line.
				sbInsert.AppendLine(" --inner join Atribui as AT on((AT.Tipo0 = MC.Tipo and AT.Num0 = MC.Numero and AT.Ano0 = MC.Ano) or(AT.Tipo1 = MC.Tipo and AT.Num1 = MC.Numero and AT.Ano1 = MC.Ano");
				// First half: the receipt is the Tbc side 0 of Atribui and the invoice is side 1,
				// and the invoice must have movement rows.
				sbInsert.AppendLine(" inner join Atribui as AT on(AT.Tipo0 = MC.Tipo and AT.Num0 = MC.Numero and AT.Ano0 = MC.Ano)");
				sbInsert.AppendLine(" inner join Tbc_Movimentos as TB on(TB.Tipo = AT.Tipo1 and TB.Numero = AT.Num1 and TB.Ano = AT.Ano1)");
				// Left join plus "TBRC.REC_Tipo is null" skips receipts that already have a
				// Tbc_Recibos row with no recall code and an Estado other than 'C'. A receipt
				// whose only existing rows are in 'C', or that carry a recall code, is inserted
				// again.
				sbInsert.AppendLine(" left outer join Tbc_Recibos as TBRC on(TBRC.Rec_Tipo = MC.Tipo and TBRC.Rec_Numero = MC.Numero and TBRC.Rec_Ano = MC.Ano and TBRC.Recall_Code = '' and IsNull(TBRC.Estado, 'C') <> 'C')");
				sbInsert.AppendLine(" where MC.Estado <> 'A' and TBRC.REC_Tipo is null");
				// UNION also removes rows that come out identical from both halves.
				sbInsert.AppendLine(" Union");
				sbInsert.AppendLine(" Select Distinct");
				sbInsert.AppendLine(" Estado = 'A', Evento = 'EPR', Code = ''");
				sbInsert.AppendLine(" , EO_ID = IsNull((Select top 1 Tbc_RegistosEO.EO_ID from Tbc_RegistosEO With (NoLock) where Tbc_RegistosEO.EO_Cliente = ''), '')");
				sbInsert.AppendLine(" , Event_Time = MC.DataSys");
				sbInsert.AppendLine(" , Payment_Date = MC.Data");
				sbInsert.AppendLine(" , Payment_Type =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When PagaComo.ClassificaSaft = 'TB' then '1'");
				sbInsert.AppendLine("    When PagaComo.ClassificaSaft = 'CC' or PagaComo.ClassificaSaft = 'CD'  or PagaComo.ClassificaSaft = 'MB' then '2'");
				sbInsert.AppendLine("    When PagaComo.ClassificaSaft = 'NU' then '3'");
				sbInsert.AppendLine(" Else '4'");
				sbInsert.AppendLine(" End)");
				sbInsert.AppendLine(" ,Payment_Amount = AT.Avalor");
				sbInsert.AppendLine(" ,Payment_Currency = IsNull((Select top 1 Cambios.ISO4217 from Cambios With (NoLock)Where Cambios.Codigo = MC.Cambio),'EUR')");
				sbInsert.AppendLine(" ,Payment_Payer1 = IsNull(");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 1 then '1'");
				sbInsert.AppendLine("    else '0'");
				sbInsert.AppendLine(" End),'1')");
				sbInsert.AppendLine(" ,Payment_Payer2 = TB.EO_ID");
				sbInsert.AppendLine(" ,Payer_Name =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Descricao");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End)");
				sbInsert.AppendLine(" ,Payer_Address =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Morada + ' ' + MC.CodPostal + ' ' + MC.Local");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End )");
				sbInsert.AppendLine(" ,Payer_CountryReg =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Pais");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End )");
				sbInsert.AppendLine(" ,Payer_TAX_N =");
				sbInsert.AppendLine(" (Case");
				sbInsert.AppendLine("    When TabPais.TaxFreeUE = 0 then MC.Contribuinte");
				sbInsert.AppendLine("    else ''");
				sbInsert.AppendLine(" End )");
				sbInsert.AppendLine(" ,Payment_Recipient = TB.EO_ID");
				sbInsert.AppendLine(" ,Payment_Invoice = '1'");
				sbInsert.AppendLine(" ,Invoice_Paid = (Select  NumDocAT from MovCliente as FT Where FT.Tipo = AT.Tipo0 and FT.Numero=AT.Num0 and FT.Ano = AT.Ano0) ");
				sbInsert.AppendLine(" ,Payment_Comment = ''");
				sbInsert.AppendLine(" ,REC_Tipo = MC.Tipo,REC_Numero = MC.Numero,REC_Ano = MC.Ano");
				sbInsert.AppendLine(" ,FAC_Tipo = AT.Tipo0");
				sbInsert.AppendLine(" ,FAC_Numero = AT.Num0");
				sbInsert.AppendLine(" ,FAC_Ano = AT.Ano0");
				sbInsert.AppendLine(" ,Status = '', Req_Status = '', Recall_Code = '', Recall_Motivo = '', Recall_MotivoOutro = ''");
				sbInsert.AppendLine(" from MovCliente as MC");
				sbInsert.AppendLine(" Inner Join TabTipoMov With (NoLock)on(TabTipoMov.Codigo = MC.Tipo and TabTipoMov.Modulo = 'CL' and TabTipoMov.Recibo = 1)");
				sbInsert.AppendLine(" left outer Join PagaComo With(NoLock) on(PagaComo.Codigo = MC.PagaComo)");
				sbInsert.AppendLine(" left outer Join TabPais With(NoLock) on(TabPais.Codigo = MC.Pais)");
				// Second half mirrors the first: here the receipt is side 1 of Atribui and the
				// invoice side 0.
				sbInsert.AppendLine(" inner join Atribui as AT on(AT.Tipo1 = MC.Tipo and AT.Num1 = MC.Numero and AT.Ano1 = MC.Ano)");
				sbInsert.AppendLine(" inner join Tbc_Movimentos as TB on(TB.Tipo = AT.Tipo0 and TB.Numero = AT.Num0 and TB.Ano = AT.Ano0)");
				sbInsert.AppendLine(" left outer join Tbc_Recibos as TBRC on(TBRC.Rec_Tipo = MC.Tipo and TBRC.Rec_Numero = MC.Numero and TBRC.Rec_Ano = MC.Ano and TBRC.Recall_Code = '' and IsNull(TBRC.Estado, 'C') <> 'C')");
				sbInsert.AppendLine(" where MC.Estado <> 'A' and TBRC.REC_Tipo is null)");

				// Started only after the SQL text is built, so building strings never holds an
				// open transaction.
				trans = cWork.BeginTransaction();
				transStarted = true;

				SqlCommand cmd = new SqlCommand();
				cmd.Connection = cWork;
				cmd.Transaction = trans;
				cmd.CommandText = sbInsert.ToString();
				cmd.ExecuteNonQuery();

				sbInsert = new StringBuilder();
				sbInsert.AppendLine("Insert Into Tbc_Recibos ");
				sbInsert.AppendLine("(Estado,Evento,Code,EO_ID,Event_Time,Payment_Date,Payment_Type,Payment_Amount,Payment_Currency,Payment_Payer1,Payment_Payer2 ");
				sbInsert.AppendLine(",Payer_Name,Payer_Address,Payer_CountryReg,Payer_TAX_N,Payment_Recipient,Payment_Invoice,Invoice_Paid,Payment_Comment,REC_Tipo, ");
				sbInsert.AppendLine(" REC_Numero,REC_Ano,FAC_Tipo,FAC_Numero,FAC_Ano, Status, Req_Status, Recall_CODE, Recall_Motivo, Recall_MotivoOutro ) ");
				sbInsert.AppendLine("(Select Distinct ");
				sbInsert.AppendLine("Estado='A',Evento='EPR',Code='' ");
				sbInsert.AppendLine(",EO_ID=IsNull((Select top 1 Tbc_RegistosEO.EO_ID from Tbc_RegistosEO With (NoLock) where Tbc_RegistosEO.EO_Cliente=''),'') ");
				sbInsert.AppendLine(",Event_Time=MC.DataSys ");
				sbInsert.AppendLine(",Payment_Date=MC.Data ");
				sbInsert.AppendLine(",Payment_Type=(Case When PagaComo.ClassificaSaft='TB' then '1'  ");
				sbInsert.AppendLine("                    When PagaComo.ClassificaSaft='CC' or PagaComo.ClassificaSaft='CD'  or PagaComo.ClassificaSaft='MB' then '2'  ");
				sbInsert.AppendLine("                    When PagaComo.ClassificaSaft='NU' then '3'  ");
				sbInsert.AppendLine("                    Else '4' END ) ");
				// Invoice-as-receipt case: the amount is the whole document total, and receipt and
				// invoice key fields both point to the same MovCliente row.
				sbInsert.AppendLine(",Payment_Amount=MC.TotalDoc ");
				sbInsert.AppendLine(",Payment_Currency=IsNull((Select top 1 Cambios.ISO4217 from Cambios With (NoLock) Where Cambios.Codigo=MC.Cambio),'EUR') ");
				sbInsert.AppendLine(",Payment_Payer1=IsNull((Case When TabPais.TaxFreeUE=1 then '1' else '0' END ),'1') ");
				sbInsert.AppendLine(",Payment_Payer2=TB.EO_ID ");
				sbInsert.AppendLine(",Payer_Name=(Case When TabPais.TaxFreeUE=0 then MC.Descricao else '' END ) ");
				sbInsert.AppendLine(",Payer_Address=(Case When TabPais.TaxFreeUE=0 then MC.Morada + ' ' + MC.CodPostal + ' ' + MC.Local  else '' END ) ");  
				sbInsert.AppendLine(",Payer_CountryReg=(Case When TabPais.TaxFreeUE=0 then MC.Pais else '' END ) ");
				sbInsert.AppendLine(",Payer_TAX_N=(Case When TabPais.TaxFreeUE=0 then MC.Contribuinte else '' END ) ");
				sbInsert.AppendLine(",Payment_Recipient=TB.EO_ID ");
				sbInsert.AppendLine(",Payment_Invoice='1' ");
				sbInsert.AppendLine(",Invoice_Paid=MC.NumDocAT ");
				sbInsert.AppendLine(",Payment_Comment='' ");
				sbInsert.AppendLine(",REC_Tipo=MC.Tipo,REC_Numero=MC.Numero,REC_Ano=MC.Ano ");
				sbInsert.AppendLine(",FAC_Tipo=MC.Tipo,FAC_Numero=MC.Numero,FAC_Ano=MC.Ano, ");
				sbInsert.AppendLine("Status='', Req_Status='', Recall_Code='', Recall_Motivo='', Recall_MotivoOutro='' ");
				sbInsert.AppendLine("from MovCliente as MC ");
				// Limited to document types of module 'FC' whose client effect is 'S+' or 'NA'.
				sbInsert.AppendLine("Inner Join TabTipoMov With (NoLock) on (TabTipoMov.Codigo=MC.Tipo and TabTipoMov.Modulo='FC' and (TabTipoMov.AfectaCli='S+' or TabTipoMov.AfectaCli='NA')) ");
				sbInsert.AppendLine("left outer Join PagaComo With (NoLock) on (PagaComo.Codigo=MC.PagaComo) ");
				sbInsert.AppendLine("left outer Join TabPais With (NoLock) on (TabPais.Codigo=MC.Pais) ");
				sbInsert.AppendLine("inner join Tbc_Movimentos as TB on (TB.Tipo=MC.Tipo and TB.Numero=MC.Numero  and TB.Ano=MC.Ano) ");
				sbInsert.AppendLine("left outer join Tbc_Recibos as TBRC on ");
				// The duplicate check here also requires the existing row's invoice key to equal
				// the document, matching how this statement fills FAC_ fields.
				sbInsert.AppendLine("   (TBRC.Rec_Tipo=MC.Tipo and TBRC.Rec_Numero=MC.Numero and TBRC.Rec_Ano=MC.Ano and TBRC.Fac_Tipo=MC.Tipo and TBRC.Fac_Numero=MC.Numero and TBRC.Fac_Ano=MC.Ano and TBRC.Recall_Code='' and IsNull(TBRC.Estado, 'C') <>'C') ");
				sbInsert.AppendLine("where MC.Estado<>'A' and TBRC.REC_Tipo is null ");
				// CharIndex returns the position of the classification inside 'FS;FR;': 'FS' gives
				// 1 and 'FR' gives 4, so both pass; 'NC' gives 0 and is skipped.
				sbInsert.AppendLine("and CharIndex(MC.TipoMovClassifica, 'FS;FR;') > 0 ");
				sbInsert.AppendLine(")");

				cmd.CommandText = sbInsert.ToString(); 
				cmd.ExecuteNonQuery();


				// Atualiza os registos Recibo
				cmd.CommandText = "Update Tbc_Recibos set Estado='P',Code=NEWID() where Estado='A'";
				cmd.ExecuteNonQuery();

				trans.Commit();
				transStarted = false;
			}
			catch (Exception ex)
			{
				MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "InsertRegistosRecibos", "Main", EventLogEntryType.Error);
			}
			finally
			{
				if (trans != null)
				{
					if (transStarted) trans.Rollback();
					trans.Dispose();
				}

				// Unlike the other cleanup blocks, the "use master" command here is not wrapped in
				// its own try, so a failure there propagates out of the method after the rollback
				// has run.
				if (cWork != null)
				{
					if (cWork.State == System.Data.ConnectionState.Open)
					{
						// Activa novamente o MasterDB
						SqlCommand cmd = new SqlCommand();
						cmd.Connection = cWork;
						cmd.CommandText = "use master";
						cmd.ExecuteNonQuery();

						cWork.Close();
					}

					cWork.Dispose();
				}
			}
		}

		/// <summary>
		/// Reports whether an external stop request exists for this company. It reads the global
		/// temp table ##TabacoServiceStop in master and counts rows whose Empresa equals the last
		/// four characters of the database name, for example "0042" for "EMP0042". Any error, such
		/// as the table not existing or a name shorter than four characters, makes it return false.
		/// </summary>
		private bool CheckServiceStop()
		{
			bool retValue = false;

			// Opens master rather than the company database, with an extra argument of 10 passed
			// to ConnStrManual.
			SqlConnection cConnMaster = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, "master", this.mSqlLogin, this.mSqlPwd, 10));
			
			try
			{
				cConnMaster.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 4).Value = this.mSqlDB.Substring(this.mSqlDB.Length - 4);

				cmd.CommandText = "Select Count(NumRegisto) as Contagem from ##TabacoServiceStop With (NoLock) Where Empresa=@Codigo";
				cmd.Connection = cConnMaster;
				// drint converts the scalar; any count above zero means stop.
				int nRecs = CalvaFenCommon.MainMod.drint(cmd.ExecuteScalar());

				if (nRecs > 0)
				{
					retValue = true;
				}

				cmd.Dispose();
			}
			catch (Exception) { }
			finally
			{
				if (cConnMaster.State == System.Data.ConnectionState.Open)
				{
					cConnMaster.Close();
				}
				cConnMaster.Dispose();
			}

			return retValue;
		}

		/// <summary>
		/// Decides whether a failed call should be retried by leaving the row in 'P'. Status "401",
		/// "402" or "403" means retry, except when the response code (case-insensitive) is
		/// PAYLOAD_NOT_UNIQUE or CODE_NOT_UNIQUE. Traced: ("403", null) gives true; ("403",
		/// "code_not_unique") gives false; ("500", anything) gives false; ("202", anything) gives
		/// false.
		/// </summary>
		private bool checkHttpStatus_RequestAgain(string status, string resp_code)
		{
			bool checkReq = false;

			if (status.Equals("401") || status.Equals("402") || status.Equals("403")) checkReq = true;


			// Já existe um registo com esta chave, considera-se bem sucedido
			if (checkReq)
			{
				// Null is treated as an empty code, so a retry status with no code still means
				// retry.
				if (resp_code == null) resp_code = "";
				resp_code = resp_code.ToUpper();
				if (resp_code.Equals("PAYLOAD_NOT_UNIQUE") || resp_code.Equals("CODE_NOT_UNIQUE"))
				{
					checkReq = false;
				}
			}


			return checkReq;
		}


		/// <summary>
		/// Runs one polling pass: it stops the timer, honours the stop flags, creates new receipt
		/// and movement rows, processes information requests, then walks all pending rows in a
		/// fixed order and processes each one synchronously. The timer is re-armed for five seconds
		/// after the pass, so the interval is measured from the end of one pass to the start of the
		/// next.
		/// </summary>
		public void TimerTask(object stateInfo)
		{
			// Disabling first means a pass longer than any due time can never overlap a second
			// callback of this timer.
			mCheckTasks.Change(Timeout.Infinite, Timeout.Infinite);

            // Verifica o pedido de STOP no nível superior
			if (this.mStop)
            {
                // Returns without re-arming, so polling stays off until RefreshConfig builds a new
                // timer.
                return;
            }

            // Verifica o pedido de STOP Num nivel inferior
			if (this.CheckServiceStop())
			{
                // Polls the external stop request every second without setting mIsBusy; work
                // resumes on the first callback after the row disappears.
                this.mCheckTasks.Change(1000, Timeout.Infinite);
				return;
			}
            this.mIsBusy = true;

			// Two connections: cMaster carries the long-lived union reader, and cTABACO is handed
			// to the ProcessaRegisto_ methods for their reads, updates and transactions while that
			// reader is still open.
			SqlConnection cMaster = new SqlConnection();
			cMaster.ConnectionString = CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd);

			SqlConnection cTABACO = new SqlConnection();
			cTABACO.ConnectionString = CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd);

			// Generation comes before the select, so rows created here are picked up in the same
			// pass. Both methods log their own errors and never throw, so a failure there does not
			// stop the pass.
			this.InsertRegistosRecibos();
			this.InsertRegistosTbc_Movimentos();


			try
			{
				cMaster.Open();

				StringBuilder sbSql = new StringBuilder();

				// Runs on cMaster before the union reader is opened on it, since the same
				// connection cannot hold two open readers.
				this.ProcessaRegisto_PedidosInf(cMaster);

				// Pedidos EO
				sbSql.AppendLine("Select distinct '01' as OrdemTab, Tbc_RegistosEO.Estado as Estado,  Convert(varchar (32), Tbc_RegistosEO.NumRegisto) as Chave, getDate() as DataSys, 0 as Prioridade ");
				sbSql.AppendLine("from Tbc_RegistosEO ");
				sbSql.Append("Where ");
				sbSql.AppendLine(CalvaFenCommon.MainMod.BuildWhereEstadoPedidos("Tbc_RegistosEO.Estado", true, true));

				// Pedidos Instalações
				sbSql.AppendLine("Union ");
				// Facilities, like operators, use getDate() as DataSys and priority 0, so only the
				// table tag orders them against each other.
				sbSql.AppendLine("Select distinct '02' as OrdemTab, Tbc_RegistosInst.Estado as Estado, Convert(varchar (32), Tbc_RegistosInst.NumRegisto) as Chave, getDate() as DataSys, 0 as Prioridade ");
				sbSql.AppendLine("from Tbc_RegistosInst ");
				sbSql.Append("Where ");
				sbSql.AppendLine(CalvaFenCommon.MainMod.BuildWhereEstadoPedidos("Tbc_RegistosInst.Estado", true, true));

				// Pedidos UIS
				sbSql.AppendLine("Union ");
				sbSql.AppendLine("Select distinct '03' as OrdemTab, Tbc_PedidosComposicao.Estado as Estado, Convert(varchar (32), Tbc_PedidosComposicao.NumRegisto) as Chave, Tbc_PedidosComposicao.DataSys as DataSys, 0 as Prioridade ");
				sbSql.AppendLine("from Tbc_PedidosComposicao ");
				sbSql.Append("Where ");
				sbSql.AppendLine(CalvaFenCommon.MainMod.BuildWhereEstadoPedidos("Tbc_PedidosComposicao.Estado", true, true));

				// Pedidos Composição
				sbSql.AppendLine("Union ");
				// Composition and movement rows can share a Code; DISTINCT over the selected
				// columns returns a group once when its rows share state, time and priority.
				sbSql.AppendLine("Select distinct '04' as OrdemTab, Tbc_Composicao.Estado as Estado, Tbc_Composicao.Code as Chave , ");
				sbSql.AppendLine("Tbc_Composicao.DataSys as DataSys, Tbc_EventType.Prioridade as Prioridade  ");
				sbSql.AppendLine("from Tbc_Composicao ");
				sbSql.AppendLine("Inner Join Tbc_EventType  With (NoLock) on Tbc_EventType.Codigo = Tbc_Composicao.Evento  ");
				sbSql.Append("Where ");
				sbSql.AppendLine(CalvaFenCommon.MainMod.BuildWhereEstadoPedidos("Tbc_Composicao.Estado", true, true));

				// Pedidos Movimentos
				sbSql.AppendLine("Union ");
				sbSql.AppendLine("Select distinct '05' as OrdemTab, Tbc_Movimentos.Estado as Estado, Tbc_Movimentos.Code as Chave , Tbc_Movimentos.DataSys as DataSys, Tbc_EventType.Prioridade as Prioridade ");
				sbSql.AppendLine("from Tbc_Movimentos ");
				sbSql.AppendLine("Inner Join Tbc_EventType  With (NoLock) on Tbc_EventType.Codigo = Tbc_Movimentos.Evento ");
				sbSql.Append("Where ");
				sbSql.AppendLine(CalvaFenCommon.MainMod.BuildWhereEstadoPedidos("Tbc_Movimentos.Estado", true, true));

				// Pedidos Recibos
				sbSql.AppendLine("Union ");
				sbSql.AppendLine("Select distinct '06' as OrdemTab, Tbc_Recibos.Estado as Estado, Convert(varchar (32), Tbc_Recibos.NumRegisto) as Chave , Tbc_Recibos.Event_Time as DataSys, Tbc_EventType.Prioridade as Prioridade ");
				sbSql.AppendLine("from Tbc_Recibos ");
				sbSql.AppendLine("Inner Join Tbc_EventType  With (NoLock) on Tbc_EventType.Codigo = Tbc_Recibos.Evento ");
				sbSql.Append("Where ");
				sbSql.AppendLine(CalvaFenCommon.MainMod.BuildWhereEstadoPedidos("Tbc_Recibos.Estado", true, true));




				// Rows run table by table (operators, facilities, identifier requests,
				// compositions, movements, receipts), then oldest DataSys first; priority only
				// breaks ties inside the same DataSys, highest first.
				sbSql.AppendLine("Order By OrdemTab, DataSys, Prioridade Desc ");

				SqlCommand cmd = new SqlCommand();
				cmd.Connection = cMaster;
				cmd.CommandText = sbSql.ToString();

				// Opened here rather than per row, so every ProcessaRegisto_ call in this pass
				// shares one connection and its transactions run one after another.
				cTABACO.Open();

				SqlDataReader rs = cmd.ExecuteReader();

				// Each ProcessaRegisto_ method catches and logs its own failures, so one bad row
				// does not end the loop; only a failure of the reader itself ends the pass early.
				while (rs.Read())
				{
					string Ordem = rs["OrdemTab"].ToString();

					if (Ordem.Equals("01"))
					{
						// The varchar key from the union is converted back to the integer
						// NumRegisto with drint.
						this.ProcessaRegisto_RegistosEO(cTABACO, MainMod.drint(rs["Chave"]));
					}
					else if (Ordem.Equals("02"))
					{
						this.ProcessaRegisto_RegistosInst(cTABACO, MainMod.drint(rs["Chave"]));
					}
					else if (Ordem.Equals("03"))
					{
						this.ProcessaRegisto_PedidosComposicao(cTABACO, MainMod.drint(rs["Chave"]));
					}
					else if (Ordem.Equals("04"))
					{
						// Composition and movement rows pass their Code string, because all rows
						// sharing a code are sent as one request.
						this.ProcessaRegisto_Composicao(cTABACO, rs["Chave"].ToString());
					}
					else if (Ordem.Equals("05"))
					{
						this.ProcessaRegisto_Movimentos(cTABACO, rs["Chave"].ToString());
					}
					else if (Ordem.Equals("06"))
					{
						this.ProcessaRegisto_Recibos(cTABACO, MainMod.drint(rs["Chave"]));
					}
				}
				
				rs.Close();
			}
			catch (Exception ex)
			{
				CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "TimerTask", "Main", EventLogEntryType.Error);
			}
			finally
			{
				// The "use master" on cMaster is not wrapped in a try, while the one on cTABACO
				// is.
				if (cMaster.State == System.Data.ConnectionState.Open)
				{
					// Activate Master DB
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = cMaster;
					cmd.CommandText = "use master";
					cmd.ExecuteNonQuery();

					cMaster.Close();
				}
				cMaster.Dispose();

				if (cTABACO.State == System.Data.ConnectionState.Open)
				{
					try
					{
						SqlCommand cmd = new SqlCommand();
						cmd.Connection = cTABACO;
						cmd.CommandText = "use master";
						cmd.ExecuteNonQuery();
					}
					catch(Exception) 
					{
					}


					cTABACO.Close();
				}
				cTABACO.Dispose();
			}

            // Reached after the finally blocks; clearing mIsBusy here is what lets StopProcesses
            // stop waiting.
            this.mIsBusy = false;
            // Next pass five seconds after this one ends.
            this.mCheckTasks.Change(5000, Timeout.Infinite);
		}



        #region Processa registos Abertos

        /// <summary>
        /// Handles information requests in Tbc_PedidosInf with Estado 'P'. For TNE requests it
        /// fetches the operator's facility list, updates matching Tbc_RegistosInst rows by F_ID and
        /// inserts the unknown ones when the operator's customer code is known. Every row with a
        /// known event is marked 'R'. All writes share one transaction on conn2, committed after
        /// the last row, so one failure rolls back the whole batch.
        /// </summary>
        private void ProcessaRegisto_PedidosInf(SqlConnection conn)
        {
            string EO_ID = "";

            SqlCommand cmdRead = new SqlCommand();
            // Separate connection because the reader on conn stays open while updates run.
            SqlConnection conn2 = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd));
            SqlTransaction trans = null;
            SqlDataReader rs = null;

            try
            {
                cmdRead.Connection = conn;
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select * ");
                sbSql.AppendLine("from Tbc_PedidosInf With (NoLock)");
                sbSql.AppendLine("Where Estado=@Estado");

                cmdRead.CommandText = sbSql.ToString();
                // Only rows in 'P' are read; rows already in 'R' are never seen again.
                cmdRead.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = "P";
                rs = cmdRead.ExecuteReader();

                while (rs.Read())
                {
                    // Connection and transaction are opened only when the first row arrives, so an
                    // empty table opens nothing.
                    if (conn2.State == System.Data.ConnectionState.Closed)
                    {
                        conn2.Open();
                        trans = conn2.BeginTransaction();
                    }

                    string evento = rs["Evento"].ToString();
                    int numRegistoOrigem = MainMod.drint(rs["NumRegisto"]);

                    // Events with no mOpTypes entry are skipped entirely and stay in 'P', so they
                    // are read again on every pass.
                    if (this.mOpTypes.ContainsKey(evento))
                    {
                        OperationType op = this.mOpTypes[evento];

                        // Only TNE builds and sends a request; other known events are just marked
                        // 'R' below.
                        if (evento.Equals("TNE"))
                        {
                            TNE_RequestType req = new TNE_RequestType();
							TNE_ResponseType tneResp = null;

                            req.Code = rs["Code"].ToString();
                            req.TAX_N = rs["TAX_N"].ToString();
                            EO_ID = rs["EO_ID"].ToString();

							string sEO_Code = "";
							string sF_ID = "";
							string sM_ID = "";
							// In test mode checkEOID replaces EO_ID, and the replaced value is
							// what the request carries and what the customer lookup below uses.
							checkEOID(op.Dentsu, ref EO_ID, ref sEO_Code, ref sF_ID, ref sM_ID);
							req.EO_ID = EO_ID;


							// F_ID is sent only when non-blank, so otherwise the request field
							// keeps its default.
							if (rs["F_ID"].ToString().Trim().Length > 0)
							{
								req.F_ID = rs["F_ID"].ToString();
							}


							if (!op.Dentsu)
                            {
                                // This overload also passes the expected response type, which is
                                // why the result can be cast to TNE_ResponseType.
                                tneResp = (TNE_ResponseType)this.mINCMcom.MakeRequest(op.Endpoint, req, op.DentsuRouter, typeof(TNE_ResponseType));
                            }
                            else
                            {
                                tneResp = (TNE_ResponseType)this.mDentsuCom.MakeRequest(op.Endpoint, req, op.DentsuRouter, typeof(TNE_ResponseType));
                            }

							// Trata o Response
							if (tneResp.Status.Equals("202"))
							{
								// Obter o codigo do cliente da tabela Tbc_RegistosEO
								string Cod_Cliente = "";
								SqlCommand cSel = new SqlCommand();
								cSel.Connection = conn2;
								cSel.Transaction = trans;
								cSel.CommandText = "Select EO_Cliente from Tbc_RegistosEO Where EO_ID=@EO_ID";
								cSel.Parameters.Add("@EO_ID", SqlDbType.VarChar, 50).Value = EO_ID;
								try
								{
									// When no row matches, ExecuteScalar returns null and ToString
									// throws; the catch leaves Cod_Cliente empty, which later
									// blocks inserts.
									Cod_Cliente = cSel.ExecuteScalar().ToString();
								}
								catch { }
								cSel.Dispose();

								if (Cod_Cliente == null) Cod_Cliente = "";

								// Each facility is matched on F_ID: existing rows get the address
								// fields and ActServico = 1; unknown ones are inserted only when a
								// customer code exists, and otherwise dropped.
								for (int i = 0; i < tneResp.Facility_List.Length; i++)
								{
									SqlCommand cInsUp = new SqlCommand();
									cInsUp.Connection = conn2;
									cInsUp.Transaction = trans;

									// Verificar se as Instalações existem
									StringBuilder sbSqlUp = new StringBuilder();
									sbSqlUp.AppendLine("UPDATE Tbc_RegistosInst ");
									sbSqlUp.AppendLine("SET");
									sbSqlUp.AppendLine("F_Address = @F_Address");
									sbSqlUp.AppendLine(", F_StreetNumber = @F_StreetNumber");
									sbSqlUp.AppendLine(", F_StreetFraction = @F_StreetFraction");
									sbSqlUp.AppendLine(", F_PostalCode = @F_PostalCode");
									sbSqlUp.AppendLine(", F_City = @F_City");
									sbSqlUp.AppendLine(", ActServico= 1 ");
									sbSqlUp.AppendLine(" WHERE F_ID = @F_ID");

									cInsUp.CommandText = sbSqlUp.ToString();


									cInsUp.Parameters.Add("@F_Address", SqlDbType.VarChar, 300).Value = tneResp.Facility_List[i].F_Address;
									cInsUp.Parameters.Add("@F_StreetNumber", SqlDbType.VarChar, 10).Value = tneResp.Facility_List[i].F_StreetNumber;
									cInsUp.Parameters.Add("@F_StreetFraction", SqlDbType.VarChar, 20).Value = tneResp.Facility_List[i].F_StreetFraction;
									cInsUp.Parameters.Add("@F_PostalCode", SqlDbType.VarChar, 10).Value = tneResp.Facility_List[i].F_PostalCode;
									cInsUp.Parameters.Add("@F_City", SqlDbType.VarChar, 100).Value = tneResp.Facility_List[i].F_City;


									cInsUp.Parameters.Add("@F_ID", SqlDbType.VarChar, 50).Value = tneResp.Facility_List[i].F_ID;


									// The affected-row count decides between update and insert, so
									// a facility present under several rows updates all of them.
									int nUp = cInsUp.ExecuteNonQuery();

									if (nUp == 0)
									{
										if (Cod_Cliente.Trim().Length > 0)
										{
											// Adds @EO_Cliente to the same command, so the insert
											// reuses the address and F_ID parameters already bound
											// for the update.
											cInsUp.Parameters.Add("@EO_Cliente", SqlDbType.VarChar, 10).Value = Cod_Cliente;
											StringBuilder sbSqlIns = new StringBuilder();
											sbSqlIns.AppendLine("INSERT INTO Tbc_RegistosInst ");
											sbSqlIns.AppendLine("(Estado ,Evento ,Code, EO_Cliente, Identifica, F_Facultado ,F_Address ,F_District ,F_Country ,F_Type ,F_Type_Other ");
											sbSqlIns.AppendLine(", F_Status, F_ExciseNumber1, F_ExciseNumber2, OtherFID_R, OtherFID_N, F_ID, GLN, Status, Req_Status , TipoRegisto ");
											sbSqlIns.AppendLine(", F_ClienteArm, Rota, F_StreetNumber, F_StreetFraction, F_PostalCode, F_City, ActServico, F_AddressInfo, PrevFID_B, PrevFID_ID)");
											// New rows get country 'PT', F_Type '3', blank state
											// and event, and numeric flags at 0, plus the address
											// from the response.
											sbSqlIns.AppendLine("VALUES ('','','', @EO_Cliente, '', 0 ,@F_Address , '', 'PT' ,'3' ,'' ");
											sbSqlIns.AppendLine(", 0, 0, '', 0, '', @F_ID, '', '', '', '' ");
											sbSqlIns.AppendLine(", '', '', @F_StreetNumber, @F_StreetFraction, @F_PostalCode, @F_City, 1, '', 0, '')");
											cInsUp.CommandText = sbSqlIns.ToString();
											cInsUp.ExecuteNonQuery();
										}
									}
								}
							}

							// Runs in the batch transaction, so logged errors are kept or rolled
							// back together with the facility changes.
							this.Insert_ErrorLog(conn2, trans, tneResp);
						}

						// Marking 'R' happens for every known event regardless of the response
						// status, so a failed TNE call is not retried.
						sbSql = new StringBuilder();
                        sbSql.AppendLine("Update Tbc_PedidosInf Set Estado='R' Where NumRegisto=@NumRegisto ");

                        SqlCommand cmdUpdate = new SqlCommand();
                        cmdUpdate.CommandText = sbSql.ToString();
                        cmdUpdate.Connection = conn2;
                        cmdUpdate.Transaction = trans;
                        cmdUpdate.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegistoOrigem;
                        cmdUpdate.ExecuteNonQuery();
                        cmdUpdate.Dispose();
                    }
                }
                rs.Close();

                // Commits only when at least one row opened conn2.
                if (conn2.State == System.Data.ConnectionState.Open)
                {
                    trans.Commit();
                    conn2.Close();
                }
            }
            catch (Exception ex)
            {
                CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_PedidosInf", "Proc", System.Diagnostics.EventLogEntryType.Error);

                // The rollback here covers every row processed in this call, including updates for
                // rows before the failing one.
                if (trans != null)
                {
                    trans.Rollback();
                }
            }
            finally
            {
                if (rs != null)
                {
                    if (!rs.IsClosed)
                    {
                        rs.Close();
                    }
                }

                cmdRead.Dispose();
                if (trans != null)
                {
                    trans.Dispose();
                }

                if (conn2.State == System.Data.ConnectionState.Open) conn2.Close();
                conn2.Dispose();
            }
        }

		#region checkEOID

		/// <summary>
		/// In test mode it overwrites the identifiers with fixed values chosen by the channel flag:
		/// false sets EO_ID and EO_Code, true sets EO_ID and F_ID. Outside test mode every ref
		/// argument is left as passed. The return value equals mTestes, which callers use to decide
		/// whether to copy the replaced values into their requests. M_ID is never written.
		/// </summary>
		private bool checkEOID(bool Dentsu, ref string EO_ID, ref string EO_Code, ref string F_ID, ref string M_ID)
		{
			if (this.mTestes)
			{
				if (!Dentsu)
				{
					EO_ID = "3PA_5607332003270";
					EO_Code = "25324337";
				}
				else
				{
					EO_ID = "EOID_TEST_DENTSU";
					F_ID = "FID_TEST_DENTSU";
				}
			}

			return this.mTestes;
		}
		#endregion



        /// <summary>
        /// Parses a JSON text into Service_Response with DataContractJsonSerializer. The text is
        /// written to a MemoryStream through a StreamWriter, and the stream is rewound before
        /// reading. Any failure, including malformed JSON, returns null instead of throwing.
        /// </summary>
        public Service_Response TestResponse(string jsonResponse)
        {
            Service_Response retVal = new Service_Response();


            try
            {
                MemoryStream mStream = new MemoryStream();
                StreamWriter oMyStreamWriter = new StreamWriter(mStream);
                oMyStreamWriter.Write(jsonResponse);
                oMyStreamWriter.Flush();
                mStream.Position = 0;

                System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Service_Response));
                retVal = (Service_Response)ser.ReadObject(mStream);
                mStream.Close();
                mStream.Dispose();
            }
            catch
            {
                retVal = null;
            }


            return retVal;
        }

        /// <summary>
        /// Records the outcome of one call. The response is read as Service_Response when its exact
        /// type is that class, and otherwise cast to TNE_ResponseType, so any other type throws
        /// InvalidCastException. With mWriteLog on, the raw texts go to Tbc_PedidosLog on a
        /// separate connection; then, if the call raised an exception or returned errors,
        /// Tbc_ErrorLog rows are written inside the caller's transaction.
        /// </summary>
        private void Insert_ErrorLog(SqlConnection conn, SqlTransaction trans, object objResponse)
        {
            string l_request = "";
            string l_response = "";
            string l_codigo = "";
            bool l_exception = false;
            Request_Errors[] l_Errors = new Request_Errors[0];
            string l_ExceptionMessage = "";

            if (objResponse.GetType() == typeof(Service_Response))
            {
                Service_Response resp = (Service_Response)objResponse;
                l_codigo = resp.Code;
                l_request = resp.Request;
                l_response = resp.Response;
                l_exception = resp.Exception;
                l_Errors = resp.Errors;
                l_ExceptionMessage = resp.ExceptionMessage;
            }
            else
            {
                TNE_ResponseType resp = (TNE_ResponseType)objResponse;
                l_codigo = resp.Code;
                l_request = resp.Request;
                l_response = resp.Response;
                l_exception = resp.Exception;
                l_Errors = resp.Errors;
                l_ExceptionMessage = resp.ExceptionMessage;
            }

            // Nulls become empty values, so the log inserts never send a null parameter value.
            if (l_codigo == null) l_codigo = "";
            if (l_request == null) l_request = "";
            if (l_response == null) l_response = "";
            if (l_Errors == null) l_Errors = new Request_Errors[0];


            if (this.mWriteLog)
            {
                if (l_request != null && l_response != null)
                {
                    // Separate connection and no transaction, so the Tbc_PedidosLog row is kept
                    // even when the caller later rolls back; any failure there is ignored.
                    SqlConnection connTest = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd));



                    try
                    {
                        connTest.Open();
                        SqlCommand cmdLog = new SqlCommand();
                        cmdLog.Connection = connTest;

                        cmdLog.CommandText = "Insert Into Tbc_PedidosLog (Code, Request, Response, DataSys) values (@Code, @Request, @Response, getDate())";
                        cmdLog.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 40).Value = l_codigo;
                        cmdLog.Parameters.Add("@Request", System.Data.SqlDbType.Text).Value = l_request;
                        cmdLog.Parameters.Add("@Response", System.Data.SqlDbType.Text).Value = l_response;
                        cmdLog.ExecuteNonQuery();
                    }
                    catch (Exception) { }
                    finally
                    {
                        if (connTest.State == System.Data.ConnectionState.Open)
                        {
                            connTest.Close();
                        }

                        connTest.Dispose();
                    }
                }
            }


            // Nothing more to write when there was neither an exception nor a returned error.
            if (!l_exception && l_Errors.Length == 0) return;

            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.Transaction = trans;

                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Insert Into Tbc_ErrorLog (");
                sbSql.AppendLine("Code, Error_InternalID, Error_Code, Error_Descr, DataSys ");
                sbSql.AppendLine(") values (");
                sbSql.AppendLine("@Code, @Error_InternalID, @Error_Code, @Error_Descr, getDate() ");
                sbSql.AppendLine(") ");

                cmd.CommandText = sbSql.ToString();

                cmd.Parameters.Add("@Code", SqlDbType.VarChar, 40).Value = l_codigo;
                // The three error parameters are declared once and refilled per row.
                cmd.Parameters.Add("@Error_InternalID", SqlDbType.Text);
                cmd.Parameters.Add("@Error_Code", SqlDbType.Text);
                cmd.Parameters.Add("@Error_Descr", SqlDbType.Text);

                // An exception takes precedence: a single row with the exception message is
                // written, and any Errors entries are not logged.
                if (l_exception)
                {
                    cmd.Parameters["@Error_InternalID"].Value = "";
                    cmd.Parameters["@Error_Code"].Value = "";
                    cmd.Parameters["@Error_Descr"].Value = l_ExceptionMessage;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // One row per returned error, all sharing the response code. Example: two
                    // errors give two rows with the same Code.
                    for (int i = 0; i < l_Errors.Length; i++)
                    {
                        cmd.Parameters["@Error_InternalID"].Value = l_Errors[i].Error_InternalID;
                        cmd.Parameters["@Error_Code"].Value = l_Errors[i].Error_Code;
                        cmd.Parameters["@Error_Descr"].Value = l_Errors[i].Error_Descr;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception reaches the calling ProcessaRegisto_ method, whose catch logs it
                // and whose finally rolls back the transaction holding the status update.
                throw ex;
            }
        }

        /// <summary>
        /// Sends one operator-registry row. REO in 'P' sends a registration (from the v2 switch, no
        /// request, and the row is reset); REO in any other state sends an IEO lookup with the
        /// REO's code and tax number; CEO, DEO and IEO send their own types. The row's Estado,
        /// Status, Req_Status and Code are then updated, plus EO_ID/EO_Code when a lookup returns
        /// them. Returns false on every path.
        /// </summary>
        public bool ProcessaRegisto_RegistosEO(SqlConnection conn, int numRegisto)
        {
            bool retValue = false;

            string evento = "";
            string l_TxCode = "";
            string estado = "";
            string l_Estado = "R";

            // Nothing is done while the first channel has no service endpoint; the row stays
            // untouched and is selected again on the next pass.
            if (this.mINCMServiceEndpoint.Trim().Length == 0)
            {
                return false;
            }

            REO_RequestType lReo = new REO_RequestType();
            IEO_RequestType lIeo = new IEO_RequestType();
            CEO_RequestType_v1 lCeo = new CEO_RequestType_v1();
            CEO_RequestType_v2 lCeo2= new CEO_RequestType_v2();
            DEO_RequestType lDeo = new DEO_RequestType();

            SqlTransaction trans = null;
            bool transStarted = false;
            SqlDataReader rsAux = null;

            try
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select * ");
                sbSql.AppendLine("From TBC_RegistosEO Where NumRegisto=@NumRegisto");

                SqlCommand rsCmd = new SqlCommand();
                rsCmd.CommandText = sbSql.ToString();
                rsCmd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;
                rsCmd.Connection = conn;

                // Read on the shared cTABACO connection, and closed before the transaction below
                // is started on it.
                rsAux = rsCmd.ExecuteReader();

                if (rsAux.Read())
                {
                    evento = rsAux["Evento"].ToString();
                    l_TxCode = rsAux["Code"].ToString();
                    estado = rsAux["Estado"].ToString();


                    string EO_ID = rsAux["EO_ID"].ToString();
					string EO_Code = rsAux["EO_Code"].ToString();
					string F_ID = "";
					string M_ID = "";
					// Always called with the first channel's flag, since every operator operation
					// goes through mINCMcom.
					checkEOID(false, ref EO_ID, ref EO_Code, ref F_ID, ref M_ID);


					if (evento.Equals("REO"))
                    {
                        lReo.Code = rsAux["Code"].ToString();
                        // Profiles and other identifiers are stored as text and converted with
                        // MainMod helpers into arrays for the request.
                        lReo.EO_Profile = MainMod.StringToIntArr(rsAux["EO_Profile"].ToString());
                        lReo.EO_Name1 = rsAux["EO_Name1"].ToString();
                        lReo.EO_Name2 = rsAux["EO_Name2"].ToString();
                        lReo.EO_Address = rsAux["EO_Address"].ToString();
                        lReo.EO_CountryReg = rsAux["EO_CountryReg"].ToString();
                        lReo.EO_Email = rsAux["EO_Email"].ToString();
                        lReo.VAT_R = MainMod.drintbool(rsAux["VAT_R"]);
                        lReo.VAT_N = rsAux["VAT_N"].ToString();
                        lReo.TAX_N = rsAux["TAX_N"].ToString();
                        lReo.EO_ExciseNumber1 = MainMod.drintbool(rsAux["EO_ExciseNumber1"]);
                        lReo.EO_ExciseNumber2 = rsAux["EO_ExciseNumber2"].ToString();
                        lReo.OtherEOID_R = MainMod.drintbool(rsAux["OtherEOID_R"]);
                        lReo.OtherEOID_N = MainMod.StringToStringArr(rsAux["OtherEOID_N"].ToString());
                        lReo.Reg_3RD = MainMod.drintbool(rsAux["Reg_3RD"]);
                        lReo.Reg_EOID = rsAux["Reg_EOID"].ToString();
                        lReo.EO_OtherID = rsAux["EO_OtherID"].ToString();
                    }
                    else if (evento.Equals("IEO"))
                    {
                        lIeo.Code = rsAux["Code"].ToString();
                        lIeo.TAX_N = rsAux["TAX_N"].ToString();
                    }
                    else if (evento.Equals("CEO"))
                    {
                        // v2 renames fields (EO_Address becomes EO_StreetName, EO_City becomes
                        // EO_Municipality) and adds EO_AddressInfo; the same columns feed both
                        // versions.
                        if (!CheckV2())
                        {
                            lCeo.Code = rsAux["Code"].ToString();
                            lCeo.EO_Profile = MainMod.StringToIntArr(rsAux["EO_Profile"].ToString());
                            lCeo.EO_ID = EO_ID;
                            lCeo.EO_CODE = EO_Code; 
                            lCeo.EO_Name1 = rsAux["EO_Name1"].ToString();
                            lCeo.EO_Name2 = rsAux["EO_Name2"].ToString();
                            lCeo.EO_Address = rsAux["EO_Address"].ToString();
                            lCeo.EO_StreetNumber = rsAux["EO_StreetNumber"].ToString();
                            lCeo.EO_StreetFraction = rsAux["EO_StreetFraction"].ToString();
                            lCeo.EO_PostalCode = rsAux["EO_PostalCode"].ToString();
                            lCeo.EO_City = rsAux["EO_City"].ToString();
                            lCeo.EO_CountryReg = rsAux["EO_CountryReg"].ToString();
                            lCeo.EO_Email = rsAux["EO_Email"].ToString();
                            lCeo.VAT_R = MainMod.drintbool(rsAux["VAT_R"]);
                            lCeo.VAT_N = rsAux["VAT_N"].ToString();
                            lCeo.TAX_N = rsAux["TAX_N"].ToString();
                            lCeo.EO_ExciseNumber1 = MainMod.drintbool(rsAux["EO_ExciseNumber1"]);
                            lCeo.EO_ExciseNumber2 = rsAux["EO_ExciseNumber2"].ToString();
                            lCeo.OtherEOID_R = MainMod.drintbool(rsAux["OtherEOID_R"]);
                            lCeo.OtherEOID_N = MainMod.StringToStringArr(rsAux["OtherEOID_N"].ToString());
                            lCeo.Reg_3RD = MainMod.drintbool(rsAux["Reg_3RD"]);
                            lCeo.Reg_EOID = rsAux["Reg_EOID"].ToString();

                            // An empty identifier list is sent as null instead of an empty array.
                            if (lCeo.OtherEOID_N.Length == 0) lCeo.OtherEOID_N = null;
						}
                        else
                        {
                            lCeo2.Code = rsAux["Code"].ToString();
                            lCeo2.EO_Profile = MainMod.StringToIntArr(rsAux["EO_Profile"].ToString());
                            lCeo2.EO_ID = EO_ID;
                            lCeo2.EO_CODE = EO_Code;
                            lCeo2.EO_Name1 = rsAux["EO_Name1"].ToString();
                            lCeo2.EO_Name2 = rsAux["EO_Name2"].ToString();
                            lCeo2.EO_StreetName= rsAux["EO_Address"].ToString();
                            lCeo2.EO_StreetNumber = rsAux["EO_StreetNumber"].ToString();
                            lCeo2.EO_StreetFraction = rsAux["EO_StreetFraction"].ToString();
                            lCeo2.EO_PostalCode = rsAux["EO_PostalCode"].ToString();
                            lCeo2.EO_Municipality = rsAux["EO_City"].ToString();
                            lCeo2.EO_AddressInfo = rsAux["EO_AddressInfo"].ToString();
                            lCeo2.EO_CountryReg = rsAux["EO_CountryReg"].ToString();
                            lCeo2.EO_Email = rsAux["EO_Email"].ToString();
                            lCeo2.VAT_R = MainMod.drintbool(rsAux["VAT_R"]);
                            lCeo2.VAT_N = rsAux["VAT_N"].ToString();
                            lCeo2.TAX_N = rsAux["TAX_N"].ToString();
                            lCeo2.EO_ExciseNumber1 = MainMod.drintbool(rsAux["EO_ExciseNumber1"]);
                            lCeo2.EO_ExciseNumber2 = rsAux["EO_ExciseNumber2"].ToString();
                            lCeo2.OtherEOID_R = MainMod.drintbool(rsAux["OtherEOID_R"]);
                            lCeo2.OtherEOID_N = MainMod.StringToStringArr(rsAux["OtherEOID_N"].ToString());
                            lCeo2.Reg_3RD = MainMod.drintbool(rsAux["Reg_3RD"]);
                            lCeo2.Reg_EOID = rsAux["Reg_EOID"].ToString();

                            if (lCeo2.OtherEOID_N.Length == 0) lCeo2.OtherEOID_N = null;
                        }
                    }
                    else if (evento.Equals("DEO"))
                    {
                        lDeo.Code = rsAux["Code"].ToString();
                        lDeo.EO_ID = EO_ID;
                        lDeo.EO_CODE = EO_Code;
                        lDeo.Reg_3RD = MainMod.drintbool(rsAux["Reg_3RD"]);
                        lDeo.Reg_EOID = rsAux["Reg_EOID"].ToString();
                    }
                }
                rsAux.Close();
                rsCmd.Dispose();

                Object objRequest = null;

                // REO rows past 'P' use the IEO entry, so they are sent as a lookup on the IEO
                // path.
                string opevento = evento;
                if (evento.Equals("REO"))
                {
                    if (estado.Equals("P"))
                    {
                        opevento = evento;
                    }
                    else
                    {
                        opevento = "IEO";
                    }
                }
                else
                {
                    opevento = evento;
                }

                OperationType op = null;

                // Inner try so failures during sending and updating are logged even though the
                // outer catch uses the same source name.
                try
                {
                    op = this.mOpTypes[opevento];


                    if (evento.Equals("REO"))
                    {
                        if (estado.Equals("P"))
                        {
                            objRequest = lReo;
							if (this.CheckV2())
							{
								// After the switch date a pending REO row sends nothing and falls
								// through to the reset branch below.
								objRequest = null;
							}
						}
                        else
                        {
                            // The lookup reuses the REO's code and tax number, so the answer
                            // relates to the same registration.
                            lIeo.Code = lReo.Code;
                            lIeo.TAX_N = lReo.TAX_N;
                            objRequest = lIeo;
                        }
                    }
                    else if (evento.Equals("CEO"))
                    {
                        if (!CheckV2())
						{
							objRequest = lCeo;
						}
                        else
						{
							objRequest = lCeo2;
						}
					}
                    else if (evento.Equals("DEO"))
                    {
                        objRequest = lDeo;
                    }
                    else if (evento.Equals("IEO"))
                    {
                        objRequest = lIeo;
                    }

                    if (objRequest != null)
                    {
                        Service_Response resp = null;

                        if (!op.Dentsu)
                        {
                            resp = (Service_Response)this.mINCMcom.MakeRequest(op.Endpoint, objRequest);
                        }
                        else
                        {
                            resp = (Service_Response)this.mDentsuCom.MakeRequest(op.Endpoint, objRequest, op.DentsuRouter);
                        }

                        // Traced order: Estado starts as 'R'; 401/402/403 without a uniqueness
                        // code sets 'P'; the non-202 check below then sets 'R' again, so for
                        // example "403" ends as 'R' and "202" keeps 'R'.
                        if (this.checkHttpStatus_RequestAgain(resp.Status, resp.Code))
                        {
                            l_Estado = "P";
                        }


                        if (!resp.Exception)
                        {
                            if (evento.Equals("REO") && estado.Equals("E"))
                            {

                                // A finished lookup for an REO in 'E' is closed as 'R'.
                                if (resp.Req_Status.Equals("CONCLUDED"))
                                {
                                    l_Estado = "R";
                                }
                            }
                        }

						if (!resp.Status.Equals("202"))
						{
							l_Estado = "R";
						}

						// A non-null code from the server replaces the row's code, so later calls
						// and the error log use the server's value.
						if (resp.Code != null)
						{
							if (!resp.Code.Equals(l_TxCode))
							{
								l_TxCode = resp.Code;
							}
						}


						StringBuilder sbSqlUpd = new StringBuilder();
                        sbSqlUpd.AppendLine("Update Tbc_RegistosEO Set ");
                        sbSqlUpd.AppendLine(" Estado=@Estado");
                        sbSqlUpd.AppendLine(", Status=@Status");
                        sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                        sbSqlUpd.AppendLine(", Code=@Code");
                        
                        // The transaction starts after the remote call, so no database locks are
                        // held while waiting on the network.
                        trans = conn.BeginTransaction();
                        transStarted = true;

                        SqlCommand cmdUpd = new SqlCommand();
                        cmdUpd.Connection = conn;
                        cmdUpd.Transaction = trans;
                        cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = l_Estado;
                        cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = resp.Status;
                        cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = resp.Req_Status;
                        cmdUpd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 50).Value = l_TxCode;
                        cmdUpd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;

                        // Extra columns are added only in two cases: REO in 'E' with Req_Status
                        // CONCLUDED stores both returned IDs, and IEO with status 202 stores each
                        // returned ID that is not blank.
                        if (evento.Equals("REO") && estado.Equals("E"))
                        {
                            if (resp.Req_Status.Equals("CONCLUDED"))
                            {
                                sbSqlUpd.AppendLine(", EO_ID=@EO_ID");
                                sbSqlUpd.AppendLine(", EO_Code=@EO_Code");
                                cmdUpd.Parameters.Add("@EO_ID", System.Data.SqlDbType.VarChar, 50).Value = resp.EO_ID;
                                cmdUpd.Parameters.Add("@EO_Code", System.Data.SqlDbType.VarChar, 50).Value = resp.EO_CODE;
                            }
                        }
                        else if (evento.Equals("IEO"))
                        {
                            if (resp.Status.Equals("202"))
                            {
                                if (resp.EO_ID.Trim().Length != 0)
                                {
                                    sbSqlUpd.AppendLine(", EO_ID=@EO_ID");
                                    cmdUpd.Parameters.Add("@EO_ID", System.Data.SqlDbType.VarChar, 50).Value = resp.EO_ID;
                                }

                                if (resp.EO_CODE.Trim().Length != 0)
                                {
                                    sbSqlUpd.AppendLine(", EO_Code=@EO_Code");
                                    cmdUpd.Parameters.Add("@EO_Code", System.Data.SqlDbType.VarChar, 50).Value = resp.EO_CODE;
                                }
                            }
                        }

                        // The WHERE clause is appended last because the optional SET columns above
                        // are added first.
                        sbSqlUpd.AppendLine("Where NumRegisto=@NumRegisto");


                        cmdUpd.CommandText = sbSqlUpd.ToString();
                        cmdUpd.ExecuteNonQuery();


						// Na correcção do recebimento d euma resposta sem código, preenche-o com o enviado
						if (resp.Code.Equals(""))
						{
							resp.Code = l_TxCode;
						}

						// The error log shares the transaction, so the status update and the error
						// rows commit together.
						this.Insert_ErrorLog(conn, trans, resp);

						trans.Commit();
                        transStarted = false;
                    }
                    else
                    {
                        StringBuilder sbSqlUpd = new StringBuilder();
                        sbSqlUpd.AppendLine("Update Tbc_RegistosEO Set ");
                        sbSqlUpd.AppendLine(" Estado=@Estado");
                        sbSqlUpd.AppendLine(", Status=@Status");
                        sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                        sbSqlUpd.AppendLine(", Code=@Code");
                        sbSqlUpd.AppendLine("Where NumRegisto=@NumRegisto");

                        trans = conn.BeginTransaction();
                        transStarted = true;

                        SqlCommand cmdUpd = new SqlCommand();
                        cmdUpd.Connection = conn;
                        cmdUpd.Transaction = trans;
                        // Reset branch: the row closes as 'R' with blank status, request status
                        // and code, without any remote call.
                        cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = "R";
                        cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = "";
                        cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = "";
                        cmdUpd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 50).Value = "";
                        cmdUpd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;
                        cmdUpd.CommandText = sbSqlUpd.ToString();
                        cmdUpd.ExecuteNonQuery();

                        trans.Commit();
                        transStarted = false;
                    }
                }
                catch (Exception ex)
                {
                    CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_RegistosEO", "Proc", System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_RegistosEO", "Proc", System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {

                if (rsAux != null)
                {
                    if (!rsAux.IsClosed)
                    {
                        rsAux.Close();
                    }
                }


                // Only an uncommitted transaction is rolled back.
                if (trans != null)
                {
                    if (transStarted)
                    {
                        trans.Rollback();
                    }

                }

            }
            return retValue;
        }

		private bool CheckV2()
		{
			// Compared against DateTime.Now on every call, so a method that calls it several times
			// can see the answer change if the switch moment passes mid-call. The field's default,
			// MaxValue, keeps it false.
			return DateTime.Now >= this.mDataMuda_v2;
		}

		/// <summary>
		/// Sends one facility-registry row: RFA (register), CFA (correct) or DFA (deregister), with
		/// v1 or v2 request types chosen by CheckV2. The row is joined with Tbc_RegistosEO on
		/// EO_Cliente to get the operator's IDs and third-party fields. If the join finds no row,
		/// evento stays empty and the mOpTypes lookup throws, which the catch logs. Returns false
		/// on every path.
		/// </summary>
		public bool ProcessaRegisto_RegistosInst(SqlConnection conn, int numRegisto)
        {
            bool retValue = false;

            string evento = "";
            string l_TxCode = "";
            string estado = "";
            string l_Estado = "R";

            RFA_RequestType_v1 lRfa = new RFA_RequestType_v1();
            RFA_RequestType_v2 lRfa2 = new RFA_RequestType_v2();

            CFA_RequestType_v1 lCfa = new CFA_RequestType_v1();
            CFA_RequestType_v2 lCfa2 = new CFA_RequestType_v2();

            DFA_RequestType lDfa = new DFA_RequestType();

            SqlTransaction trans = null;
            bool transStarted = false;
            SqlDataReader rs = null;

            try
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select TBC_RegistosInst.Estado , TBC_RegistosInst.Evento, TBC_RegistosInst.Code, TBC_RegistosInst.EO_Cliente, ");
                sbSql.AppendLine("TBC_RegistosInst.Identifica, TBC_RegistosInst.F_Facultado, TBC_RegistosInst.F_Address, TBC_RegistosInst.F_Country, ");
                sbSql.AppendLine("TBC_RegistosInst.F_Type, TBC_RegistosInst.F_Type_Other, TBC_RegistosInst.F_Status, ");
                sbSql.AppendLine("TBC_RegistosInst.F_ExciseNumber1, TBC_RegistosInst.F_ExciseNumber2, TBC_RegistosInst.OtherFID_R, ");
                sbSql.AppendLine("TBC_RegistosInst.OtherFID_N, Tbc_RegistosInst.GLN, TBC_RegistosInst.F_ID, TBC_RegistosInst.TipoRegisto, TBC_RegistosInst.F_ClienteArm, TBC_RegistosInst.Rota, ");
                sbSql.AppendLine("Tbc_RegistosEO.EO_ID, Tbc_RegistosEO.EO_CODE as EO_Code, Tbc_RegistosEO.Reg_3RD, Tbc_RegistosEO.Reg_EOID, ");
                sbSql.AppendLine("PrevFID_B, PrevFID_ID ");
				sbSql.AppendLine(",F_StreetNumber, F_StreetFraction, F_PostalCode, F_City, F_AddressInfo ");		// Novos campos v2
				sbSql.AppendLine("from TBC_RegistosInst ");
                sbSql.AppendLine("Inner Join Tbc_RegistosEO on Tbc_RegistosEO.EO_Cliente = Tbc_RegistosInst.EO_Cliente ");
                sbSql.AppendLine("Where TBC_RegistosInst.NumRegisto=@NumRegisto"); 

                SqlCommand rsCmd = new SqlCommand();
                rsCmd.CommandText = sbSql.ToString();
                rsCmd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;
                rsCmd.Connection = conn;

                rs = rsCmd.ExecuteReader();

                if (rs.Read())
                {
                    evento = rs["Evento"].ToString();
                    l_TxCode = rs["Code"].ToString();
                    estado = rs["Estado"].ToString();
                    string EO_ID = rs["EO_ID"].ToString();
					string EO_Code = rs["EO_Code"].ToString();
					string F_ID = rs["F_ID"].ToString();
					string M_ID = "";
					// Looked up before the type branches so checkEOID gets the right channel flag;
					// an unknown event throws KeyNotFoundException here.
					OperationType opRegisto = this.mOpTypes[evento];
					checkEOID(opRegisto.Dentsu, ref EO_ID, ref EO_Code, ref F_ID, ref M_ID);


					if (evento.Equals("RFA"))
                    {
						if (!CheckV2())
						{
							lRfa.Code = rs["Code"].ToString();
							lRfa.EO_ID = EO_ID;
							lRfa.EO_CODE = EO_Code;
							
							// GLN is set only when present, so a blank value leaves the request
							// field at its default.
							if (rs["GLN"].ToString().Length > 0)
							{
								lRfa.GLN = rs["GLN"].ToString();
							}
							lRfa.F_Address = rs["F_Address"].ToString();
							lRfa.F_StreetNumber = rs["F_StreetNumber"].ToString();
							lRfa.F_StreetFraction = rs["F_StreetFraction"].ToString();
							lRfa.F_PostalCode = rs["F_PostalCode"].ToString();
							lRfa.F_City = rs["F_City"].ToString();
							lRfa.F_Country = rs["F_Country"].ToString();
							lRfa.F_Type = MainMod.drint(rs["F_Type"]);
							lRfa.F_Type_Other = rs["F_Type_Other"].ToString();
							lRfa.F_Status = MainMod.drintbool(rs["F_Status"]);
							lRfa.F_ExciseNumber1 = MainMod.drintbool(rs["F_ExciseNumber1"]);
							lRfa.F_ExciseNumber2 = rs["F_ExciseNumber2"].ToString();
							lRfa.OtherFID_R = MainMod.drintbool(rs["OtherFID_R"]);
							lRfa.OtherFID_N = MainMod.StringToStringArr(rs["OtherFID_N"].ToString());
							lRfa.Reg_3RD = MainMod.drintbool(rs["Reg_3RD"]);
							lRfa.Reg_EOID = rs["Reg_EOID"].ToString();
						}
                        else
                        {
                            lRfa2.Code = rs["Code"].ToString();
                            lRfa2.EO_ID = EO_ID;
                            lRfa2.EO_CODE = EO_Code;
                            if (rs["GLN"].ToString().Length > 0) lRfa2.GLN = rs["GLN"].ToString();
							// v2 takes the same address columns under new names and adds
							// F_AddressInfo; flags are sent as integers through drint instead of
							// booleans.
							lRfa2.F_StreetName = rs["F_Address"].ToString();
							lRfa2.F_StreetNumber = rs["F_StreetNumber"].ToString();
							lRfa2.F_StreetFraction = rs["F_StreetFraction"].ToString();
							lRfa2.F_PostalCode = rs["F_PostalCode"].ToString();
							lRfa2.F_Municipality = rs["F_City"].ToString();
							lRfa2.F_AddressInfo = rs["F_AddressInfo"].ToString();
							lRfa2.F_Country = rs["F_Country"].ToString();
                            lRfa2.F_Type = MainMod.drint(rs["F_Type"]);
                            lRfa2.F_Type_Other = MainMod.drint(rs["F_Type_Other"].ToString());
                            lRfa2.F_Status = MainMod.drint(rs["F_Status"]);
                            lRfa2.F_ExciseNumber1 = MainMod.drint(rs["F_ExciseNumber1"]);
                            lRfa2.F_ExciseNumber2 = rs["F_ExciseNumber2"].ToString();
                            lRfa2.OtherFID_R = MainMod.drint(rs["OtherFID_R"]);
                            lRfa2.OtherFID_N = MainMod.StringToStringArr(rs["OtherFID_N"].ToString());

                            // The previous facility ID is sent only when its flag is 1.
                            lRfa2.PrevFID_B = MainMod.drint(rs["PrevFID_B"]);
                            if (lRfa2.PrevFID_B == 1)
                            {
                                lRfa2.PrevFID_ID = rs["PrevFID_ID"].ToString();
                            }

                            lRfa2.Reg_3RD = MainMod.drintbool(rs["Reg_3RD"]);
                            lRfa2.Reg_EOID = rs["Reg_EOID"].ToString();
                        }
					}
                    else if (evento.Equals("CFA"))
                    {
						if (!CheckV2())
						{
							lCfa.Code = rs["Code"].ToString();
							lCfa.EO_ID = EO_ID;
							lCfa.EO_CODE = EO_Code;
							lCfa.F_ID = F_ID;
							lCfa.F_Address = rs["F_Address"].ToString();
							lCfa.F_StreetNumber = rs["F_StreetNumber"].ToString();
							lCfa.F_StreetFraction = rs["F_StreetFraction"].ToString();
							lCfa.F_PostalCode = rs["F_PostalCode"].ToString();
							lCfa.F_City = rs["F_City"].ToString();
							lCfa.F_Country = rs["F_Country"].ToString();
							lCfa.F_Type = MainMod.drint(rs["F_Type"]);
							lCfa.F_Type_Other = rs["F_Type_Other"].ToString();
							lCfa.F_Status = MainMod.drintbool(rs["F_Status"]);
							lCfa.F_ExciseNumber1 = MainMod.drintbool(rs["F_ExciseNumber1"]);
							lCfa.F_ExciseNumber2 = rs["F_ExciseNumber2"].ToString();
							lCfa.OtherFID_R = MainMod.drintbool(rs["OtherFID_R"]);
							lCfa.OtherFID_N = MainMod.StringToStringArr(rs["OtherFID_N"].ToString());
							lCfa.Reg_3RD = MainMod.drintbool(rs["Reg_3RD"]);
							lCfa.Reg_EOID = rs["Reg_EOID"].ToString();
						}
                        else
                        {
                            lCfa2.Code = rs["Code"].ToString();
                            lCfa2.EO_ID = EO_ID;
                            lCfa2.EO_CODE = EO_Code;
                            lCfa2.F_ID = F_ID;
							// v2 correction sends address info, type and flags but not the street
							// address fields that v1 sends.
							lCfa2.F_AddressInfo = rs["F_AddressInfo"].ToString();
							lCfa2.F_Type = MainMod.drint(rs["F_Type"]);
                            lCfa2.F_Type_Other = rs["F_Type_Other"].ToString();
                            lCfa2.F_Status = MainMod.drint(rs["F_Status"]);
                            lCfa2.F_ExciseNumber1 = MainMod.drint(rs["F_ExciseNumber1"]);
                            lCfa2.F_ExciseNumber2 = rs["F_ExciseNumber2"].ToString();
                            lCfa2.OtherFID_R = MainMod.drint(rs["OtherFID_R"]);
                            lCfa2.OtherFID_N = MainMod.StringToStringArr(rs["OtherFID_N"].ToString());

                            lCfa2.PrevFID_B = MainMod.drint(rs["PrevFID_B"]);
                            if (lCfa2.PrevFID_B == 1)
                            {
                                lCfa2.PrevFID_ID = rs["PrevFID_ID"].ToString();
                            }
                            lCfa2.Reg_3RD = MainMod.drintbool(rs["Reg_3RD"]);
                            lCfa2.Reg_EOID = rs["Reg_EOID"].ToString();
                        }
                    }
                    else if (evento.Equals("DFA"))
                    {
                        lDfa.Code = rs["Code"].ToString();
                        lDfa.EO_ID = EO_ID;
                        lDfa.EO_CODE = EO_Code;
                        // Deregistration takes F_ID straight from the row, so checkEOID's test
                        // replacement of F_ID does not reach it.
                        lDfa.F_ID = rs["F_ID"].ToString();
                        lDfa.Reg_3RD = MainMod.drintbool(rs["Reg_3RD"]);
                        lDfa.Reg_EOID = rs["Reg_EOID"].ToString();
                    }
                }
                rs.Close();
                rsCmd.Dispose();

                Object objRequest = null;

				if (evento.Equals("RFA"))
				{
					if (!CheckV2())
					{
						objRequest = lRfa;
					}
					else
					{
						objRequest = lRfa2;
					}
				}
                else if (evento.Equals("CFA"))
                {
					if (!CheckV2())
					{
						objRequest = lCfa;
					}
					else
					{
						objRequest = lCfa2;
					}
				}
                else if (evento.Equals("DFA"))
                {
                    objRequest = lDfa;
                }

                OperationType op = this.mOpTypes[evento];

                Service_Response resp = null;

                if (!op.Dentsu)
                {
                    resp = (Service_Response)this.mINCMcom.MakeRequest(op.Endpoint, objRequest);
                }
                else
                {
                    resp = (Service_Response)this.mDentsuCom.MakeRequest(op.Endpoint, objRequest, op.DentsuRouter);
                }

				if (resp.Code != null)
				{
					if (!resp.Code.Equals(l_TxCode))
					{
						l_TxCode = resp.Code;
					}
				}

				bool bReqTrue = false;
                // Traced: non-202 sets 'R', then 401/402/403 without a uniqueness code sets 'P',
                // so "401" leaves the row pending for retry while "500" closes it as 'R'. Status
                // "202" keeps the initial 'R'.
                if (resp.Status.Equals("202"))
                {
                    bReqTrue = true;
                }
                else
                {
                    l_Estado = "R";
                }

                if (this.checkHttpStatus_RequestAgain(resp.Status, resp.Code))
                {
                    l_Estado = "P";
                }

                StringBuilder sbSqlUpd = new StringBuilder();
                sbSqlUpd.AppendLine("Update Tbc_RegistosInst Set ");
                sbSqlUpd.AppendLine(" Estado=@Estado");
                sbSqlUpd.AppendLine(", Status=@Status");
                sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                sbSqlUpd.AppendLine(", F_ID=@F_ID");
                sbSqlUpd.AppendLine(", Code=@Code");
                sbSqlUpd.AppendLine("Where NumRegisto=@NumRegisto");

                trans = conn.BeginTransaction();
                transStarted = true;

                SqlCommand cmdUpd = new SqlCommand();
                cmdUpd.Connection = conn;
                cmdUpd.Transaction = trans;
                cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = l_Estado;
                cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = resp.Status;
                cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = resp.Req_Status;
                // F_ID is always overwritten with the value the response carries.
                cmdUpd.Parameters.Add("@F_ID", System.Data.SqlDbType.VarChar, 50).Value = resp.F_ID;
                cmdUpd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 50).Value = l_TxCode;
                cmdUpd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;
                cmdUpd.CommandText = sbSqlUpd.ToString();
                cmdUpd.ExecuteNonQuery();

				// Na correcção do recebimento d euma resposta sem código, preenche-o com o enviado
				if (resp.Code.Equals(""))
				{
					resp.Code = l_TxCode;
				}

				this.Insert_ErrorLog(conn, trans, resp);
                trans.Commit();
                transStarted = false;
            }
            catch (Exception ex)
            {
                CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_RegistosInst", "Proc", System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                if (rs != null)
                {
                    if (!rs.IsClosed)
                    {
                        rs.Close();
                    }
                }

                if (trans != null)
                {
                    if (transStarted)
                    {
                        trans.Rollback();
                    }

                }
            }
            return retValue;
        }

        /// <summary>
        /// Handles identifier requests. ISA in any state other than 'E' sends an issue request,
        /// generates a GUID as the internal retrieval code and moves the row to 'E'; ISA in 'E'
        /// sends a retrieval (RUI) with that code and closes the row only when codes come back. RCL
        /// sends a recall. The returned code lists are joined into RET_Codigos. Returns false on
        /// every path.
        /// </summary>
        public bool ProcessaRegisto_PedidosComposicao(SqlConnection conn, int numRegisto)
        {
            bool retValue = false;

            string evento = "";
            string l_TxCode = "";
            string estado = "";
            string l_Estado = "R";
            string l_RetInternalID = "";

            ISA_RequestType lIsa = new ISA_RequestType();
            RCL_RequestType lRcl = new RCL_RequestType();
            RUI_RequestType lRui = new RUI_RequestType();

            SqlTransaction trans = null;
            bool transStarted = false;

            try
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select Tbc_PedidosComposicao.Evento, Tbc_PedidosComposicao.Code, Tbc_PedidosComposicao.Estado,");
                sbSql.AppendLine("Tbc_PedidosComposicao.EO_ID, Tbc_PedidosComposicao.F_ID, Tbc_PedidosComposicao.NumCodigos as Req_Quantity, Tbc_PedidosComposicao.EAN as GTIN, ");
                sbSql.AppendLine("Tbc_PedidosComposicao.Motivo as Recall_Reason1, Tbc_PedidosComposicao.MotivoOutro as Recall_Reason2, Tbc_PedidosComposicao.Recall_CODE, Tbc_PedidosComposicao.RUI_CODE ");
                sbSql.AppendLine("from Tbc_PedidosComposicao");
                sbSql.AppendLine("Where Tbc_PedidosComposicao.NumRegisto=@NumRegisto");

                SqlCommand rsCmd = new SqlCommand();
                rsCmd.CommandText = sbSql.ToString();
                rsCmd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;
                rsCmd.Connection = conn;

                SqlDataReader rs = rsCmd.ExecuteReader();

                if (rs.Read())
                {
                    evento = rs["Evento"].ToString();
                    l_TxCode = rs["Code"].ToString();
                    estado = rs["Estado"].ToString();
                    string EO_ID = rs["EO_ID"].ToString();
					string EO_Code = "";
					string F_ID = rs["F_ID"].ToString();
					string M_ID = "";
					// Always called with the first channel's flag.
					checkEOID(false, ref EO_ID, ref EO_Code, ref F_ID, ref M_ID);

					if (evento.Equals("ISA"))
                    {
                        if (!estado.Equals("E"))
                        {
                            lIsa.Code = rs["Code"].ToString();
                            lIsa.EO_ID = EO_ID;
                            lIsa.F_ID = F_ID;
                            lIsa.Req_Quantity = MainMod.drint(rs["Req_Quantity"]);
                            lIsa.GTIN = rs["GTIN"].ToString();
                            // The GUID made here becomes RUI_CODE (stored below only for source
                            // state 'P') and is the Code of the later retrieval request.
                            l_RetInternalID = Guid.NewGuid().ToString();
                        }
                        else
                        {
                            // The retrieval carries the stored internal code as its own Code and
                            // the original request's code as Req_Code.
                            lRui.Code = rs["RUI_CODE"].ToString();
                            lRui.EO_ID = EO_ID;
                            lRui.F_ID = F_ID;
                            lRui.Req_Type = 2; // Confirmação
                            lRui.Req_Code = rs["Code"].ToString();
                            l_RetInternalID = rs["RUI_CODE"].ToString();
                        }
                    }
                    else if (evento.Equals("RCL"))
                    {
                        lRcl.Code = rs["Code"].ToString();
                        lRcl.EO_ID = EO_ID;
                        // Recall is sent with the current time, not the row's DataSys.
                        lRcl.Message_Time_Long = this.Get_Message_Time_Long();
                        lRcl.Recall_CODE = rs["Recall_CODE"].ToString();
                        lRcl.Recall_Reason1 = MainMod.drint(rs["Recall_Reason1"]);
                        lRcl.Recall_Reason2 = rs["Recall_Reason2"].ToString();
                        lRcl.Recall_Reason3 = "";
                    }
                }
                rs.Close();

                Object objRequest = null;

                string op_evento = evento;

                if (evento.Equals("ISA"))
                {
                    if (!estado.Equals("E"))
                    {
                        objRequest = lIsa;
                        // An issue request moves the row to 'E' whatever happens next, unless the
                        // retry check below resets it to 'P'.
                        l_Estado = "E";
                    }
                    else
                    {
                        objRequest = lRui;
                        op_evento = "RUI";
                    }
                }
                else if (evento.Equals("RCL"))
                {
                    objRequest = lRcl;
                    // Identifier recalls use RCL_I, which goes through mINCMcom.
                    op_evento = "RCL_I";
                }

                OperationType op = this.mOpTypes[op_evento];

                Service_Response resp = null;

                if (!op.Dentsu)
                {
                    resp = (Service_Response)this.mINCMcom.MakeRequest(op.Endpoint, objRequest);
                }
                else
                {
                    resp = (Service_Response)this.mDentsuCom.MakeRequest(op.Endpoint, objRequest);
                }


                bool bReqTrue = false;
                if (resp.Status.Equals("202"))
                {
                    bReqTrue = true;
                }
                else
                {
                    // Only non-202 answers can set 'P' here.
                    if (this.checkHttpStatus_RequestAgain(resp.Status, resp.Code))
                    {
                        l_Estado = "P";
                    }
                }

                if (evento.Equals("ISA") && estado.Equals("E"))
                {
                    // A request status containing "payment" in any case, such as
                    // "PAYMENT_PENDING", keeps the row in 'E' so the retrieval is repeated later.
                    if (resp.Req_Status.ToLower().Contains("payment"))
                    {
                        l_Estado = "E";
                    }
                }


                // Aplica a regra dos códigos da adesão para homologação se não necessita de efectuar nenhum tipo de pagamento...
                if (evento.Equals("ISA") && resp.Status.Equals("202") && objRequest.GetType().Equals(typeof(RUI_RequestType)))
                {
                    bool alterarEstado = true;
                    if (resp.Req_aUI != null)
                    {
                        if (resp.Req_aUI.Length != 0)
                        {
                            alterarEstado = false;
                        }
                    }

                    if (resp.Req_upUI != null)
                    {
                        if (resp.Req_upUI.Length != 0)
                        {
                            alterarEstado = false;
                        }
                    }

                    if (resp.Req_upUI_i != null)
                    {
                        if (resp.Req_upUI_i.Length != 0)
                        {
                            alterarEstado = false;
                        }
                    }

                    if (resp.Req_upUI_s != null)
                    {
                        if (resp.Req_upUI_s.Length != 0)
                        {
                            alterarEstado = false;
                        }
                    }

                    if (resp.Response != null)
                    {
                        if (resp.Response.Trim().Length == 0) alterarEstado = true;
                    }


                    if (alterarEstado)
                    {
                        l_Estado = "E";
                    }
                }


                trans = conn.BeginTransaction();
                transStarted = true;

                SqlCommand cmdUpd = new SqlCommand();
                cmdUpd.Connection = conn;
                cmdUpd.Transaction = trans;
                cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = l_Estado;
                cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = resp.Status;
                cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = resp.Req_Status;
                cmdUpd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numRegisto;
                cmdUpd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 50).Value = l_TxCode;

                StringBuilder sbSqlUpd = new StringBuilder();
                sbSqlUpd.AppendLine("Update Tbc_PedidosComposicao Set ");
                sbSqlUpd.AppendLine(" Estado=@Estado");
                sbSqlUpd.AppendLine(", Status=@Status");
                sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                sbSqlUpd.AppendLine(", Code=@Code");

                // RUI_CODE is written only when the row was in 'P', so rows in other states keep
                // their stored internal code.
                if (evento.Equals("ISA") && estado.Equals("P"))
                {
                    if (l_RetInternalID.Trim().Length > 0)
                    {
                        sbSqlUpd.AppendLine(", RUI_CODE=@RUI_CODE");
                        cmdUpd.Parameters.Add("@RUI_CODE", System.Data.SqlDbType.VarChar, 40).Value = l_RetInternalID;
                    }
                }


                // Non-empty lists are joined in the order aUI, upUI, upUI_i, upUI_s, with
                // MainMod.sepDinamicos between entries. Example with separator S: aUI {a1, a2} and
                // upUI {u1} give "a1Sa2Su1".
                StringBuilder sbRet = new StringBuilder();
                if (resp.Req_aUI != null)
                {
                    if (resp.Req_aUI.Length != 0)
                    {
                        if (sbRet.Length > 0) sbRet.Append(";");
                        sbRet.Append(this.StringArrayToListaDB(resp.Req_aUI));
                    }
                }

                if (resp.Req_upUI != null)
                {
                    if (resp.Req_upUI.Length != 0)
                    {
                        if (sbRet.Length > 0) sbRet.Append(MainMod.sepDinamicos);
                        sbRet.Append(this.StringArrayToListaDB(resp.Req_upUI));
                    }
                }

                if (resp.Req_upUI_i != null)
                {
                    if (resp.Req_upUI_i.Length != 0)
                    {
                        if (sbRet.Length > 0) sbRet.Append(MainMod.sepDinamicos);
                        sbRet.Append(this.StringArrayToListaDB(resp.Req_upUI_i));
                    }
                }

                if (resp.Req_upUI_s != null)
                {
                    if (resp.Req_upUI_s.Length != 0)
                    {
                        if (sbRet.Length > 0) sbRet.Append(MainMod.sepDinamicos);
                        sbRet.Append(this.StringArrayToListaDB(resp.Req_upUI_s));
                    }
                }

                // RET_Codigos is written only when at least one code came back, so an empty answer
                // keeps the previous value.
                if (sbRet.Length > 0)
                {
                    sbSqlUpd.AppendLine(", RET_Codigos=@RET_Codigos");
                    cmdUpd.Parameters.Add("@Ret_Codigos", System.Data.SqlDbType.Text).Value = sbRet.ToString();
                }


                sbSqlUpd.AppendLine("Where NumRegisto=@NumRegisto");

                cmdUpd.CommandText = sbSqlUpd.ToString();
                cmdUpd.ExecuteNonQuery();


                // Na correcção do recebimento d euma resposta sem código, preenche-o com o enviado
                if (resp.Code.Equals(""))
                {
                    resp.Code = l_TxCode;
                }

                this.Insert_ErrorLog(conn, trans, resp);
                trans.Commit();
                transStarted = false;


                
            }
            catch (Exception ex)
            {
                CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_PedidosComposicao", "Proc", System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                if (trans != null)
                {
                    if (transStarted)
                    {
                        trans.Rollback();
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Joins the non-null entries with MainMod.sepDinamicos. The separator goes only between
        /// kept items, so {"x", null, "y"} gives "x", separator, "y", and an empty array gives "".
        /// Callers check for null before calling.
        /// </summary>
        private string StringArrayToListaDB(string[] array)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] != null)
                {
                    if (sb.Length > 0) sb.Append(MainMod.sepDinamicos);
                    sb.Append(array[i]);
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Sends all Tbc_Movimentos rows sharing one Code as one request. Rows are read in
        /// NumRegisto order with their document, closing data, transport and currency details; the
        /// first row fills the header and every row adds its UI string to the request's lists.
        /// After the call, every row of the code gets the new state, status and code. Returns false
        /// on every path.
        /// </summary>
        public bool ProcessaRegisto_Movimentos(SqlConnection conn, string code)
        {
            bool retValue = false;

            string evento = "";
            string estado = "";
            string l_Estado = "R";

            SqlCommand cmdRead = new SqlCommand();
            cmdRead.Connection = conn;
			// The company's own operator ID (the Tbc_RegistosEO row with empty EO_Cliente) is sent
			// as EO_ID for EDP, EDX, EVR, EIV and EPO instead of the row's EO_ID. If no such row
			// exists, ExecuteScalar returns null, the failure is logged, and the value stays
			// empty.
			cmdRead.CommandText = "Select EO_ID  from Tbc_RegistosEO Where EO_Cliente = ''";

			string l_EO_ID_BASE_DE_DADOS = "";
            try
            {
				l_EO_ID_BASE_DE_DADOS = cmdRead.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
                MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_Movimentos", "Get EO_IO Base", EventLogEntryType.Error);
            }

            IDA_RequestType lIda = new IDA_RequestType();
            EDP_RequestType_v1 lEdp = new EDP_RequestType_v1();
			EDP_RequestType_v2 lEdp2 = new EDP_RequestType_v2();
            EDX_RequestType_v2 lEdx2 = new EDX_RequestType_v2();
			ERP_RequestType lErp = new ERP_RequestType();
            EUD_RequestType lEud = new EUD_RequestType();
            EVR_RequestType lEvr = new EVR_RequestType();
            EIV_RequestType_v1 lEiv = new EIV_RequestType_v1();
            EIV_RequestType_v2 lEiv2 = new EIV_RequestType_v2();
            EPO_RequestType lEpo=new EPO_RequestType();
            RCL_RequestType lRcl = new RCL_RequestType();

            SqlConnection conn2 = new SqlConnection(CalvaFenCommon.MainMod.ConnStrManual(this.mSqlServer, this.mSqlDB, this.mSqlLogin, this.mSqlPwd));
            SqlCommand cmdChg = new SqlCommand();

            SqlTransaction trans = null;
            bool transStarted = false;
            SqlDataReader rs = null;
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;

                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select Tbc_Movimentos.Estado, Tbc_Movimentos.Evento, Tbc_Movimentos.Code, Tbc_Movimentos.EO_ID, Tbc_Movimentos.F_ID, Tbc_Movimentos.ProductReturn, ");

				conn2.Open();
				cmdChg.Connection = conn2;

				// Builds the transport start as date text + "T" + time text, which is parsed by
				// fixed positions further down; empty when the document has no transport data.
				sbSql.AppendLine("IsNull((select Data_Inicio + 'T' + Hora_Inicio from DadosTransporte With (NoLock) Where DadosTransporte.Tipo = MovCliente.Tipo and DadosTransporte.Numero = MovCliente.Numero and DadosTransporte.Ano=MovCliente.Ano), '') as DataHoraTransporte, ");

				// With this substring in the database name (any case), the company facility is
				// taken per document warehouse; otherwise the first matching company facility is
				// used.
				if (this.mSqlDB.ToLower().Contains("eurogest"))
				{
					sbSql.AppendLine("IsNull((select F_ID from Tbc_RegistosInst  where EO_Cliente = '' and TipoRegisto = 'Instalação' and F_ClienteArm = movcliente.armazem),'') as F_IDEmpresa, ");
				}
				else
				{
					sbSql.AppendLine("IsNull((select F_ID from Tbc_RegistosInst  where EO_Cliente = '' and TipoRegisto = 'Instalação' ),'') as F_IDEmpresa, ");
				}

				sbSql.AppendLine("Tbc_Movimentos.TipoDesactivacao as Deact_Reason1, Tbc_Movimentos.TipoDesactivacaoOutro as Deact_Reason2, ");
                sbSql.AppendLine("Tbc_Movimentos.TipoUI,  Tbc_Movimentos.EAN, Tbc_Movimentos.NumSerie as UI, Tbc_Movimentos.Palete, Tbc_Movimentos.NumRegisto as NumRegisto, ");
                // Closing-data fields default to 0 or '' when the document has no Tbc_FechaDocs
                // row, so destination type 0 fills none of the destination branches.
                sbSql.AppendLine("Tbc_Movimentos.DataSys, IsNull(Tbc_FechaDocs.Destino,0) as Destination_ID1, ");
                sbSql.AppendLine("IsNull(Tbc_FechaDocs.Instalacoes,'') as Instalacoes, IsNull(Tbc_FechaDocs.F_Address,'') as Destination_ID5, ");
                sbSql.AppendLine("IsNull(Tbc_FechaDocs.Transporte,0) as Transport_mode, IsNull(Tbc_FechaDocs.TransporteID,'') as Transport_vehicle, ");
                sbSql.AppendLine("IsNull(Tbc_FechaDocs.ContentorID,'') as Transport_cont2, IsNull(Tbc_FechaDocs.NumOpLog,'') as Transport_s2, ");
                sbSql.AppendLine("IsNull(Tbc_FechaDocs.CodRefAdmin,'') as EMCS_ARC, IsNull(Tbc_FechaDocs.CodAcompSimpl,'') as SAAD_number, ");
                sbSql.AppendLine("IsNull(Tbc_FechaDocs.NumRefAdua,'') as Exp_DeclarationNumber, IsNull(Tbc_FechaDocs.Observa,'') as Comment, ");

                sbSql.AppendLine("(Case ");
                sbSql.AppendLine("When MovCliente.NumDocAT is null then '' ");
                sbSql.AppendLine("Else MovCliente.NumDocAT");
                sbSql.AppendLine("End) as Invoice_Number, ");

                sbSql.AppendLine("IsNull(MovCliente.Data,'') as Invoice_Date, ");
                sbSql.AppendLine("IsNull(MovCliente.Descricao,'') as Buyer_Name, ");
                sbSql.AppendLine("(Case  ");
                sbSql.AppendLine("   When MovCliente.Numero is null then '' ");
                sbSql.AppendLine("   Else LTrim(Rtrim(MovCliente.Morada + ' ' + MovCliente.CodPostal + ' ' + MovCliente.Local)) ");
                sbSql.AppendLine("End) as Buyer_Address, ");

				// Morada, Localidade, CodPostal na venda
				sbSql.AppendLine(" IsNull(MovCliente.Morada,'') as MovCliente_Morada, ");
				sbSql.AppendLine(" IsNull(MovCliente.Local,'') as MovCliente_Local, ");
				sbSql.AppendLine(" IsNull(MovCliente.CodPostal,'') as MovCliente_CodPostal, ");

                // Morada, Localidade, CodPostal, Pais no transporte
				sbSql.AppendLine("(Case  ");
                sbSql.AppendLine("   When MovCliente.Numero is null then '' ");
                sbSql.AppendLine("   Else DadosTransporte.Descarga_Morada ");
                sbSql.AppendLine("End) as DadosTransporte_Morada, ");
				sbSql.AppendLine("(Case  ");
				sbSql.AppendLine("   When MovCliente.Numero is null then '' ");
				sbSql.AppendLine("   Else DadosTransporte.Descarga_Localidade ");
				sbSql.AppendLine("End) as DadosTransporte_Localidade, ");
				sbSql.AppendLine("(Case  ");
				sbSql.AppendLine("   When MovCliente.Numero is null then '' ");
				sbSql.AppendLine("   Else DadosTransporte.Descarga_Pais ");
				sbSql.AppendLine("End) as DadosTransporte_Pais, ");

				sbSql.AppendLine("(Case  ");
				sbSql.AppendLine("   When MovCliente.Numero is null then '' ");
				sbSql.AppendLine("   Else DadosTransporte.Descarga_CodPostal ");
				sbSql.AppendLine("End) as DadosTransporte_CodPostal, ");
				

				sbSql.AppendLine("IsNull(MovCliente.Pais,'') as Buyer_CountryReg, IsNull(MovCliente.Contribuinte,'') as Buyer_Tax_N, ");
                // Net amount is the total minus VAT, with missing values taken as 0: total 123.00
                // and VAT 23.00 give 100.00.
                sbSql.AppendLine("IsNull(MovCliente.TotalDoc,0) - IsNull(MovCliente.Iva,0) as Invoice_Net, ");
                sbSql.AppendLine("IsNull(Cambios.ISO4217,'') as Invoice_Currency, IsNull(Tbc_Movimentos.DocCorrecao,0) as DocCorrecao, ");
                sbSql.AppendLine("(Case ");
                sbSql.AppendLine("   When TabPais.TaxFreeUE=1 then 1 ");
                sbSql.AppendLine("   else 0 ");
                sbSql.AppendLine("End) as Invoice_Buyer1, IsNull(Tbc_Movimentos.Order_Number,'') as Order_Number, IsNull(Tbc_Movimentos.Order_Date,'') as Order_Date, ");
                sbSql.AppendLine("IsNull(Tbc_Movimentos.Recall_Code,'') as Recall_Code, IsNull(Tbc_Movimentos.Recall_Motivo,0) as Recall_Reason1, ");
                sbSql.AppendLine("IsNull(Tbc_Movimentos.Recall_MotivoOutro,'') as Recall_Reason2 ");

                sbSql.AppendLine("from Tbc_Movimentos With (NoLock)  ");
                sbSql.AppendLine("Left Outer Join Tbc_FechaDocs With (NoLock) on  ");
                sbSql.AppendLine("   Tbc_FechaDocs.Tipo = Tbc_Movimentos.Tipo   ");
                sbSql.AppendLine("   and Tbc_FechaDocs.Numero = Tbc_Movimentos.Numero   ");
                sbSql.AppendLine("   and Tbc_FechaDocs.Ano = Tbc_Movimentos.Ano  ");
                sbSql.AppendLine("Left Outer Join MovCliente With (NoLock) on  ");
                sbSql.AppendLine("   MovCliente.Tipo = Tbc_Movimentos.Tipo ");
                sbSql.AppendLine("   and MovCliente.Numero = Tbc_Movimentos.Numero  ");
                sbSql.AppendLine("   and MovCliente.Ano = Tbc_Movimentos.Ano ");
                sbSql.AppendLine("Left Outer Join DadosTransporte With (NoLock) on  ");
                sbSql.AppendLine("   DadosTransporte.Tipo = Tbc_Movimentos.Tipo ");
                sbSql.AppendLine("   and DadosTransporte.Numero = Tbc_Movimentos.Numero  ");
                sbSql.AppendLine("   and DadosTransporte.Ano = Tbc_Movimentos.Ano ");
				sbSql.AppendLine("Left Outer Join Cambios on Cambios.Codigo = MovCliente.Cambio ");
				sbSql.AppendLine("Left Outer Join TabPais on TabPais.Codigo = MovCliente.Pais");
				sbSql.AppendLine("Where Tbc_Movimentos.Code=@Code");
				sbSql.AppendLine("Order by Tbc_Movimentos.NumRegisto ");
				cmd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 40).Value = code;
                cmd.CommandText = sbSql.ToString();


                // Vai criar o obeto de acordo com o tipo de operação temos de acumular os Uis e id's na mesma variável
                bool primeiraVolta = true;

                rs = cmd.ExecuteReader();

                while (rs.Read())
                {
                    // evento and estado are overwritten on every row, so after the loop they hold
                    // the last row's values.
                    evento = rs["Evento"].ToString();
                    estado = rs["Estado"].ToString();
                    DateTime dDataSys = MainMod.drdatetime(rs["DataSys"]);
                    // DataSys is turned from local time into UTC and cut to two digits each of
                    // year, month, day and hour; minutes and seconds are dropped.
                    dDataSys = TimeZone.CurrentTimeZone.ToUniversalTime(dDataSys);
                    string sMessageTime = dDataSys.ToString("yyMMddHH");
                    string DataHoraTransporte = rs["DataHoraTransporte"].ToString();
                    string EventTime = "";

                    if (DataHoraTransporte.Trim().Length > 0)
                    {
                        // Fixed positions: year at 0 (4 chars), month at 5, day at 8, hour at 11
                        // and minutes at 14 (2 chars each), seconds 0. A shorter or differently
                        // laid out value makes Substring or the DateTime constructor throw, and
                        // the whole code group is logged and left unchanged.
                        DateTime ht = new DateTime(MainMod.drint(DataHoraTransporte.Substring(0, 4)), MainMod.drint(DataHoraTransporte.Substring(5, 2)), MainMod.drint(DataHoraTransporte.Substring(8, 2)), MainMod.drint(DataHoraTransporte.Substring(11, 2)), MainMod.drint(DataHoraTransporte.Substring(14, 2)), 0);
                        EventTime = TimeZone.CurrentTimeZone.ToUniversalTime(ht).ToString("yyMMddHH");
                    }
                    else
                    {
                        EventTime = sMessageTime;
                    }



                    string sMessageTimeLong = Get_DateTime_Long(dDataSys, false); 

                    int destination_id1 = MainMod.drint(rs["Destination_ID1"]);
                    // The facility list is split on MainMod.sepDinamicos with empty entries
                    // dropped, so an empty column gives an empty array.
                    string[] destination_ids = rs["Instalacoes"].ToString().Split(MainMod.sepDinamicos, StringSplitOptions.RemoveEmptyEntries);

					sMessageTimeLong = sMessageTimeLong.Replace("<@>", "-");
					sMessageTimeLong = sMessageTimeLong.Replace("<#>", ":");

					string l_EOID = rs["EO_ID"].ToString();
                    string l_F_ID = rs["F_ID"].ToString();
					string l_F_IDEmpresa = rs["F_IDEmpresa"].ToString();
					// A unit identifier is the serial followed by the pallet field; for aggregated
					// units ('A') the EAN goes in front. Example: UI "U1", Palete "P", EAN "E"
					// gives "E" + "U1" + "P" for type 'A' and "U1P" otherwise.
					string uiStr = string.Format("{0}{1}", rs["UI"].ToString(), rs["Palete"].ToString());
                    if (rs["TipoUI"].Equals("A"))
                    {
                        uiStr = string.Format("{0}{1}", rs["EAN"].ToString(), uiStr);
                    }

					if (evento.Equals("IDA"))
					{
						int nUiType = 0;
						// Deactivation type 1 for unit-level rows ('U'), 2 for every other TipoUI.
						if (rs["TipoUI"].ToString().Equals("U"))
						{
							nUiType = 1;
						}
						else
						{
							nUiType = 2;
						}

						// Header fields come from the first row only; later rows add UIs only.
						if (primeiraVolta)
						{
							lIda.Code = rs["Code"].ToString();
							lIda.Event_Time = sMessageTime;
							lIda.Message_Time_Long = Get_Message_Time_Long();
							lIda.EO_ID = l_EOID;
							lIda.Deact_Type = nUiType;
							lIda.Deact_Reason1 = MainMod.drint(rs["Deact_Reason1"]);
							lIda.Deact_Reason2 = rs["Deact_Reason2"].ToString();
							lIda.Deact_Reason3 = "";
						}


						// Every row, including the first, adds its UI to the deactivation list.
						lIda.internalUIS.Add(uiStr);
					}
					else if (evento.Equals("EDP"))
                    {
                        if (primeiraVolta)
                        {
							if (!this.CheckV2())
							{
								lEdp.Code = rs["Code"].ToString();
								lEdp.EO_ID = l_EO_ID_BASE_DE_DADOS;
								// Event time is the transport start when one exists, otherwise the
								// row's DataSys hour.
								lEdp.Event_Time = EventTime; //HORA DO TRANSPORTE AQUI
								lEdp.Message_Time_Long = Get_Message_Time_Long();
								lEdp.F_ID = l_F_IDEmpresa;

								lEdp.Destination_ID1 = destination_id1;
								// Destination detail depends on the type: 2 takes the first listed
								// facility (an empty list makes index 0 throw); 3 and 4 take the
								// whole list; 1 takes an address. Any other value sends only
								// Destination_ID1.
								if (destination_id1 == 2)
								{
									lEdp.Destination_ID2 = destination_ids[0];
								}
								else if (destination_id1 == 3)
								{
									lEdp.Destination_ID3 = destination_ids;
								}
								else if (destination_id1 == 4)
								{
									lEdp.Destination_ID4 = destination_ids;
								}
								else if (destination_id1 == 1)
								{
									lEdp.Destination_ID5 = rs["Destination_ID5"].ToString();
								}

								lEdp.Transport_mode = MainMod.drint(rs["Transport_mode"]);
								lEdp.Transport_vehicle = rs["Transport_vehicle"].ToString();
								// A mode of 0 with no vehicle sends the literal "n/a" instead of a
								// blank.
								if (lEdp.Transport_mode == 0 && lEdp.Transport_vehicle.Trim().Length == 0)
								{
									lEdp.Transport_vehicle = "n/a";
								}
								// Each flag is 1 exactly when its companion text is non-blank, so
								// flag and text never disagree.
								lEdp.Transport_cont1 = rs["Transport_cont2"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp.Transport_cont2 = rs["Transport_cont2"].ToString();
								lEdp.Transport_s1 = rs["Transport_s2"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp.Transport_s2 = rs["Transport_s2"].ToString();

								lEdp.EMCS = rs["EMCS_ARC"].ToString().Trim().Length > 0 ? 1 : 0; // Optional. Flag indicating that the EMCS reference number (ARC) is known.
								lEdp.EMCS_ARC = rs["EMCS_ARC"].ToString();

								lEdp.SAAD = rs["SAAD_number"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp.SAAD_number = rs["SAAD_number"].ToString();
								lEdp.Exp_Declaration = rs["Exp_DeclarationNumber"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp.Exp_DeclarationNumber = rs["Exp_DeclarationNumber"].ToString();

								lEdp.Dispatch_comment = rs["Comment"].ToString();
							}
							else
							{
								lEdp2.Code = rs["Code"].ToString();
								lEdp2.EO_ID = l_EO_ID_BASE_DE_DADOS;
								lEdp2.Event_Time = EventTime; //HORA DO TRANSPORTE AQUI
								lEdp2.Message_Time_Long = Get_Message_Time_Long();
								lEdp2.F_ID = l_F_IDEmpresa;

								lEdp2.Destination_ID1 = destination_id1;
								if (destination_id1 == 2)
								{
									lEdp2.Destination_ID2 = destination_ids[0];
								}
								else if (destination_id1 == 3)
								{
									lEdp2.Destination_ID3 = destination_ids;
								}
								else if (destination_id1 == 4)
								{
									lEdp2.Destination_ID4 = destination_ids;
								}
								else if (destination_id1 == 1)
								{
									//"Destination 1" (outro destinatário)
									
									lEdp2.Destination_ID5 = rs["DadosTransporte_Morada"].ToString();
									lEdp2.Destination_ID6 = rs["DadosTransporte_Localidade"].ToString();
									lEdp2.Destination_ID7 = rs["DadosTransporte_CodPostal"].ToString();
									lEdp2.Destination_ID8 = rs["DadosTransporte_Pais"].ToString();
								}

								lEdp2.Transport_mode = MainMod.drint(rs["Transport_mode"]);
								lEdp2.Transport_vehicle = rs["Transport_vehicle"].ToString();
								if (lEdp2.Transport_mode == 0 && lEdp2.Transport_vehicle.Trim().Length == 0)
								{
									lEdp2.Transport_vehicle = "n/a";
								}
								lEdp2.Transport_cont1 = rs["Transport_cont2"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp2.Transport_cont2 = rs["Transport_cont2"].ToString();
								lEdp2.Transport_s1 = rs["Transport_s2"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp2.Transport_s2 = rs["Transport_s2"].ToString();

								lEdp2.EMCS = rs["EMCS_ARC"].ToString().Trim().Length > 0 ? 1 : 0; // Optional. Flag indicating that the EMCS reference number (ARC) is known.
								lEdp2.EMCS_ARC = rs["EMCS_ARC"].ToString();

								lEdp2.SAAD = rs["SAAD_number"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp2.SAAD_number = rs["SAAD_number"].ToString();
								lEdp2.Exp_Declaration = rs["Exp_DeclarationNumber"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdp2.Exp_DeclarationNumber = rs["Exp_DeclarationNumber"].ToString();

								lEdp2.Dispatch_comment = rs["Comment"].ToString();
							}
						}


						// Rows of type 'U' go to upUIs and 'A' to aUIs; rows with any other TipoUI
						// are read but not sent. Lists are created lazily, so a request without a
						// given type keeps that list null.
						if (rs["TipoUI"].Equals("U"))
						{
							if (!this.CheckV2())
							{
								if (lEdp.upUIs == null) lEdp.upUIs = new List<string>();
								lEdp.upUIs.Add(uiStr);
							}
							else
							{
								if (lEdp2.upUIs == null) lEdp2.upUIs = new List<string>();
								lEdp2.upUIs.Add(uiStr);
							}
						}
						else if (rs["TipoUI"].Equals("A"))
						{
							if (!this.CheckV2())
							{
								if (lEdp.aUIs == null) lEdp.aUIs = new List<string>();
								lEdp.aUIs.Add(uiStr);
							}
							else
							{
								if (lEdp2.aUIs == null) lEdp2.aUIs = new List<string>();
								lEdp2.aUIs.Add(uiStr);
							}
						}
					}
					else if (evento.Equals("EDX"))
					{
						if (primeiraVolta)
						{
							// EDX is built only in v2; before the switch date its header stays
							// empty while UIs are still collected.
							if (this.CheckV2())
							{
								lEdx2.Code = rs["Code"].ToString();
								lEdx2.EO_ID = l_EO_ID_BASE_DE_DADOS;
								lEdx2.Event_Time = EventTime;
								lEdx2.Message_Time_Long = Get_Message_Time_Long();
								lEdx2.F_ID = l_F_IDEmpresa;

								lEdx2.Destination_1 = destination_id1;
								lEdx2.Destination_2 = rs["DadosTransporte_Morada"].ToString();
								lEdx2.Destination_3 = rs["DadosTransporte_Localidade"].ToString();
								lEdx2.Destination_4 = rs["DadosTransporte_CodPostal"].ToString();
								lEdx2.Destination_5 = rs["DadosTransporte_Pais"].ToString();

								lEdx2.Transport_mode = MainMod.drint(rs["Transport_mode"]);
								lEdx2.Transport_vehicle = rs["Transport_vehicle"].ToString();
								if (lEdx2.Transport_mode == 0 && lEdx2.Transport_vehicle.Trim().Length == 0)
								{
									lEdx2.Transport_vehicle = "n/a";
								}
								lEdx2.Transport_cont1 = rs["Transport_cont2"].ToString().Trim().Length > 0 ? 1 : 0;
								lEdx2.Transport_cont2 = rs["Transport_cont2"].ToString();

								lEdx2.S_Dispatch_comment = rs["Comment"].ToString();
							}
						}

						if (rs["TipoUI"].Equals("U"))
						{
							if (lEdx2.upUIs == null) lEdx2.upUIs = new List<string>();
							lEdx2.upUIs.Add(uiStr);
						}
						else if (rs["TipoUI"].Equals("A"))
						{
							if (lEdx2.aUIs == null) lEdx2.aUIs = new List<string>();
							lEdx2.aUIs.Add(uiStr);
						}
					}
                    else if (evento.Equals("ERP"))
                    {
                        if (primeiraVolta)
                        {
                            lErp.Code = rs["Code"].ToString();
                            lErp.EO_ID = l_EOID;
                            lErp.F_ID = l_F_ID;
                            lErp.Event_Time = EventTime;
                            lErp.Message_Time_Long = Get_Message_Time_Long();
                            lErp.Product_Return = MainMod.drint(rs["ProductReturn"]);
                            lErp.Arrival_comment = rs["Comment"].ToString();
                        }

                        if (rs["TipoUI"].Equals("U"))
                        {
                            if (lErp.upUIs == null) lErp.upUIs = new List<string>();
                            lErp.upUIs.Add(uiStr); 
                        }
                        else if (rs["TipoUI"].Equals("A"))
                        {
                            if (lErp.aUIs == null) lErp.aUIs = new List<string>();
                            lErp.aUIs.Add(uiStr); 
                        }
                    }
                    else if (evento.Equals("EUD"))
                    {
                        // EUD carries one UI, so each row overwrites the previous one and the last
                        // row of the group wins.
                        lEud.Code = rs["Code"].ToString();
                        lEud.EO_ID = l_EOID;
                        lEud.F_ID = l_F_ID;
                        lEud.Event_Time = sMessageTime;
                        lEud.Message_Time_Long = Get_Message_Time_Long();
                        lEud.aUI = uiStr;
                        lEud.disaUI_comment = rs["Comment"].ToString();
                    }
                    else if (evento.Equals("EVR"))
                    {
                        if (primeiraVolta)
                        {
                            lEvr.Code = rs["Code"].ToString();
                            lEvr.EO_ID = l_EO_ID_BASE_DE_DADOS;
                            lEvr.F_ID = l_F_ID;
                            lEvr.Event_Time = sMessageTime;
                            lEvr.Message_Time_Long = Get_Message_Time_Long();
                            lEvr.Delivery_comment = rs["Comment"].ToString();
                        }

                        if (rs["TipoUI"].Equals("U"))
                        {
                            if (lEvr.upUIs == null) lEvr.upUIs = new List<string>();
                            lEvr.upUIs.Add(uiStr);
                        }
                        else if (rs["TipoUI"].Equals("A"))
                        {
                            if (lEvr.aUIs == null) lEvr.aUIs = new List<string>();
                            lEvr.aUIs.Add(uiStr);
                        }
                    }
                    else if (evento.Equals("EIV"))
                    {
                        if (primeiraVolta)
                        {
							if (!this.CheckV2())
							{
								lEiv.Code = rs["Code"].ToString();
								lEiv.EO_ID = l_EO_ID_BASE_DE_DADOS;
								lEiv.Event_Time = sMessageTime;
								lEiv.Message_Time_Long = Get_Message_Time_Long();
								// Invoice type 1, or 2 when the movement is a correction document
								// (DocCorrecao = 1).
								lEiv.Invoice_Type1 = 1;
								if (MainMod.drint(rs["DocCorrecao"]) == 1)
								{
									lEiv.Invoice_Type1 = 2;
								}
								lEiv.Invoice_Number = rs["Invoice_Number"].ToString();
								lEiv.Invoice_Date = rs["Invoice_Date"].ToString();
								lEiv.Invoice_Seller = l_EO_ID_BASE_DE_DADOS;
								lEiv.Invoice_Buyer1 = MainMod.drint(rs["Invoice_Buyer1"]);
								// Buyer1 0 sends the buyer's name, address, country and tax
								// number; 1 (tax-free EU buyer) sends the row's EO_ID as
								// Invoice_Buyer2 instead.
								if (lEiv.Invoice_Buyer1 == 0)
								{
									lEiv.Buyer_Name = rs["Buyer_Name"].ToString();
									lEiv.Buyer_Address = rs["Buyer_Address"].ToString();
									lEiv.Buyer_CountryReg = rs["Buyer_CountryReg"].ToString();
									lEiv.Buyer_TAX_N = rs["Buyer_Tax_N"].ToString();
									lEiv.First_Seller_EU = 0;
								}
								else
								{
									lEiv.Invoice_Buyer2 = l_EOID;
								}
								lEiv.Invoice_Net = MainMod._drdouble(rs["Invoice_Net"]);
								lEiv.Invoice_Currency = rs["Invoice_Currency"].ToString();
							}
							else
							{
								lEiv2.Code = rs["Code"].ToString();
								lEiv2.EO_ID = l_EO_ID_BASE_DE_DADOS;
								lEiv2.Event_Time = sMessageTime;
								lEiv2.Message_Time_Long = Get_Message_Time_Long();
								lEiv2.Invoice_Type1 = 1;
								if (MainMod.drint(rs["DocCorrecao"]) == 1)
								{
									lEiv2.Invoice_Type1 = 2;
								}
								lEiv2.Invoice_Number = rs["Invoice_Number"].ToString();
								lEiv2.Invoice_Date = rs["Invoice_Date"].ToString();
								lEiv2.Invoice_Seller = l_EO_ID_BASE_DE_DADOS;
								lEiv2.Invoice_Buyer1 = MainMod.drint(rs["Invoice_Buyer1"]);
								if (lEiv2.Invoice_Buyer1 == 0)
								{
									lEiv2.Buyer_Name = rs["Buyer_Name"].ToString();
									// v2 sends the address in three parts from MovCliente instead
									// of the joined Buyer_Address.
									lEiv2.Buyer_Address_1 = rs["MovCliente_Morada"].ToString();
									lEiv2.Buyer_Address_2 = rs["MovCliente_Local"].ToString();
									lEiv2.Buyer_Address_3 = rs["MovCliente_CodPostal"].ToString();
									lEiv2.Buyer_CountryReg = rs["Buyer_CountryReg"].ToString();
									lEiv2.Buyer_TAX_N = rs["Buyer_Tax_N"].ToString();
									lEiv2.First_Seller_EU = 0;
								}
								else
								{
									lEiv2.Invoice_Buyer2 = l_EOID;
								}
								lEiv2.Invoice_Net = MainMod._drdouble(rs["Invoice_Net"]);
								lEiv2.Invoice_Currency = rs["Invoice_Currency"].ToString();
								lEiv2.Invoice_comment = rs["Comment"].ToString();
							}
						}

						if (rs["TipoUI"].Equals("U"))
						{
							if (!this.CheckV2())
							{
								if (lEiv.upUIs == null) lEiv.upUIs = new List<string>();
								lEiv.upUIs.Add(uiStr);
							}
							else
							{
								if (lEiv2.upUIs == null) lEiv2.upUIs = new List<string>();
								lEiv2.upUIs.Add(uiStr);
							}
						}
						else if (rs["TipoUI"].Equals("A"))
						{
							if (!this.CheckV2())
							{
								if (lEiv.aUIs == null) lEiv.aUIs = new List<string>();
								lEiv.aUIs.Add(uiStr);
							}
							else
							{
								if (lEiv2.aUIs == null) lEiv2.aUIs = new List<string>();
								lEiv2.aUIs.Add(uiStr);
							}
						}
					}
                    else if (evento.Equals("EPO"))
                    {
                        if (primeiraVolta)
                        {
                            lEpo.Code = rs["Code"].ToString();
                            lEpo.EO_ID = l_EO_ID_BASE_DE_DADOS;
                            lEpo.Event_Time = sMessageTime;
                            lEpo.Message_Time_Long = Get_Message_Time_Long();
                            lEpo.Order_Number = rs["Order_Number"].ToString();
                            lEpo.Order_Date = rs["Order_Date"].ToString();
                            lEpo.Order_comment = rs["Comment"].ToString();  
                        }

                        if (rs["TipoUI"].Equals("U"))
                        {
                            if (lEpo.upUIs == null) lEpo.upUIs = new List<string>();
                            lEpo.upUIs.Add(uiStr);
                        }
                        else if (rs["TipoUI"].Equals("A"))
                        {
                            if (lEpo.aUIs == null) lEpo.aUIs = new List<string>();
                            lEpo.aUIs.Add(uiStr);
                        }
                    }
                    else if (evento.Equals("RCL"))
                    {
                        // Recall takes its fields from whichever row is read last.
                        lRcl.EO_ID = l_EOID;
                        lRcl.Message_Time_Long = Get_Message_Time_Long();
                        lRcl.Recall_CODE = rs["Recall_Code"].ToString();
                        lRcl.Recall_Reason1 = MainMod.drint(rs["Recall_Reason1"]);
                        lRcl.Recall_Reason2 = rs["Recall_Reason2"].ToString();
                        lRcl.Recall_Reason3 = "";
                    }

                    // Cleared after the first row, whatever its event, so later rows only add UIs.
                    primeiraVolta = false;
                }
                rs.Close();

                Object objRequest = null;
                OperationType op = null;

                // Uses the last row's event; with no rows evento is empty and the lookup throws,
                // which the catch logs.
                if (evento.Equals("RCL"))
                {
                    op = this.mOpTypes["RCL_D"];
                }
                else
                {
                    op = this.mOpTypes[evento];
                }

				if (evento.Equals("IDA"))
				{
					string l_EO_ID = "";
					string l_EO_Code = "";
					string l_F_ID = "";
					string l_M_ID = "";
					// In test mode only EO_ID is replaced for deactivations.
					if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_EO_Code, ref l_F_ID, ref l_M_ID))
					{
						lIda.EO_ID = l_EO_ID;
					}

					objRequest = lIda;
                }
                else if (evento.Equals("EDP"))
                {
                    if (!this.CheckV2())
                    {
                        // The request goes without a Code, so the code the server returns becomes
                        // the rows' new Code through @CodeUpdate below.
                        lEdp.Code = null;
                    }
                    else
                    {
                        lEdp2.Code = null;
                    }
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_EO_Code, ref l_F_ID, ref l_M_ID))
                    {
                        if (!this.CheckV2())
                        {
                            lEdp.EO_ID = l_EO_ID;
                            lEdp.F_ID = l_F_ID;
                        }
                        else
                        {
                            lEdp2.EO_ID = l_EO_ID;
                            lEdp2.F_ID = l_F_ID;
                        }
                    }

                    if (!this.CheckV2())
                    {
                        objRequest = lEdp;
                    }
                    else
                    {
                        objRequest = lEdp2;
                    }
                }
                else if (evento.Equals("EDX"))
                {
                    lEdx2.Code = null;
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    // In test mode EO_ID and F_ID are replaced; other ref arguments are left
                    // unused.
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_M_ID, ref l_F_ID, ref l_EO_Code))
                    {
                        lEdx2.EO_ID = l_EO_ID;
                        lEdx2.F_ID = l_F_ID;
                    }
                    
                    objRequest = lEdx2;
                }
                else if (evento.Equals("ERP"))
                {
                    lErp.Code = null;
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_M_ID, ref l_F_ID, ref l_EO_Code))
                    {
                        lErp.EO_ID = l_EO_ID;
                        lErp.F_ID = l_F_ID;
                    }
                    objRequest =lErp;
                }
                else if (evento.Equals("EUD"))
                {
                    lEud.Code = null;
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_M_ID, ref l_F_ID, ref l_EO_Code))
                    {
                        lEud.EO_ID = l_EO_ID;
                        lEud.F_ID = l_F_ID;
                    }
                    objRequest = lEud; 
                }
                else if (evento.Equals("EVR"))
                {
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_M_ID, ref l_F_ID, ref l_EO_Code))
                    {
                        lEvr.EO_ID = l_EO_ID;
                        lEvr.F_ID = l_F_ID;
                    }
                    lEvr.Code = null;
                    objRequest = lEvr; 
                }
                else if (evento.Equals("EIV"))
                {
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_EO_Code, ref l_M_ID, ref l_F_ID))
                    {
						if (!this.CheckV2())
						{
							lEiv.EO_ID = l_EO_ID;
						}
						else
						{
							lEiv2.EO_ID = l_EO_ID;
						}
					}
					if (!this.CheckV2())
					{
						lEiv.Code = null;
						objRequest = lEiv;
					}
					else
					{
						lEiv2.Code = null;
						objRequest = lEiv2;
					}
				}
                else if (evento.Equals("EPO"))
                {
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_EO_Code, ref l_M_ID, ref l_F_ID))
                    {
                        lEpo.EO_ID = l_EO_ID;
                    }
                    lEpo.Code = null;
                    objRequest = lEpo; 
                }
                else if (evento.Equals("RCL"))
                {
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_EO_Code, ref l_M_ID, ref l_F_ID))
                    {
                        lRcl.EO_ID = l_EO_ID;
                    }
                    lRcl.Code = null;
                    objRequest = lRcl; 
                }

                // The placeholder is replaced by the channel's response.
                Service_Response resp = new Service_Response();

                if (!op.Dentsu)
                {
                    resp = (Service_Response)this.mINCMcom.MakeRequest(op.Endpoint, objRequest);
                }
                else
                {
                    resp = (Service_Response)this.mDentsuCom.MakeRequest(op.Endpoint, objRequest, op.DentsuRouter);
                }

                // Estado starts as 'R', so retry statuses without a uniqueness code end in 'P' and
                // everything else in 'R'. Traced: "402" gives 'P'; "402" with PAYLOAD_NOT_UNIQUE
                // gives 'R'; "202" gives 'R'.
                if (this.checkHttpStatus_RequestAgain(resp.Status, resp.Code))
                {
                    l_Estado = "P";
                }


                // The server's code replaces the group's code, except that an empty one falls back
                // to the code passed in.
                string l_Code = resp.Code;
                if (l_Code != null)
                {
                    if (l_Code.Length == 0)
                    {
                        l_Code = code;
                    }
                }

                StringBuilder sbSqlUpd = new StringBuilder();
                sbSqlUpd.AppendLine("Update Tbc_Movimentos Set ");
                sbSqlUpd.AppendLine(" Estado=@Estado");
                sbSqlUpd.AppendLine(", Status=@Status");
                sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                sbSqlUpd.AppendLine(", Code=@CodeUpdate ");

                // Matches on the old code, so every row of the group is updated together and the
                // group keeps one shared code.
                sbSqlUpd.AppendLine("Where Code=@Code");

                trans = conn.BeginTransaction();
                transStarted = true;

                SqlCommand cmdUpd = new SqlCommand();
                cmdUpd.Connection = conn;
                cmdUpd.Transaction = trans;
                cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = l_Estado;
                cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = resp.Status;
                cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = resp.Req_Status;
                cmdUpd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 50).Value = code;
                cmdUpd.Parameters.Add("@CodeUpdate", System.Data.SqlDbType.VarChar, 50).Value = l_Code;
                cmdUpd.CommandText = sbSqlUpd.ToString();
                cmdUpd.ExecuteNonQuery();
                
                // Na correcção do recebimento d euma resposta sem código, preenche-o com o enviado
				if (resp.Code.Equals(""))
				{
					resp.Code = code;
				}

				
				// The error log uses the same transaction as the group update.
				this.Insert_ErrorLog(conn, trans, resp);
                trans.Commit();
                transStarted = false;
            }
            catch (Exception ex)
            {
                MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_Movimentos", "Proc", EventLogEntryType.Error);
            }
            finally
            {
                if (rs != null)
                {
                    if (!rs.IsClosed)
                    {
                        rs.Close();
                    }
                }

                if (trans != null)
                {
                    if (transStarted)
                    {
                        trans.Rollback();
                    }
                }

                if (cmdChg != null)
                {
                    cmdChg.Dispose();
                }

                if (conn2 != null)
                {
                    if (conn2.State == ConnectionState.Open)
                    {
                        conn2.Close();
                    }
                    conn2.Dispose();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Sends one aggregation (EPA) built from all Tbc_Composicao rows sharing a Code, read in
        /// NumRegisto order. The first row gives the header and the aggregate identifier (Codigo);
        /// each row adds its UI to Aggregated_UIs1 for type 'U' or Aggregated_UIs2 for type 'A'.
        /// All rows of the code are then updated with the response. Returns false on every path.
        /// </summary>
        public bool ProcessaRegisto_Composicao(SqlConnection conn, string code)
        {
            bool retValue = false;

            string evento = "";
            string estado = "";
            string l_Estado = "R";

            EPA_RequestType lEPA = new EPA_RequestType();

            SqlTransaction trans = null;
            bool transStarted = false;

            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select Tbc_Composicao.Estado, Tbc_Composicao.Codigo, Tbc_Composicao.Evento, Tbc_Composicao.Code, Tbc_Composicao.EO_ID, Tbc_Composicao.F_ID, ");
                sbSql.AppendLine("Tbc_Composicao.Codigo as aUI, Tbc_Composicao.F_ID, Tbc_Composicao.TipoUI, Tbc_Composicao.UI, Tbc_Composicao.DataSys, Tbc_Composicao.Observa as Comment");
                sbSql.AppendLine("from Tbc_Composicao");
                sbSql.AppendLine("Where Tbc_Composicao.Code = @Code");
                sbSql.AppendLine("ORder By Tbc_Composicao.NumRegisto");

                // All rows with this code belong to one aggregate, so they are sent as one
                // request.
                cmd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 40).Value = code;
                cmd.CommandText = sbSql.ToString();

                // Vai criar o obeto de acordo com o tipo de operação temos de acumular os Uis e id's na mesma variável

                bool primeiraVolta = true;

                SqlDataReader rs = cmd.ExecuteReader();

                while (rs.Read())
                {
                    evento = rs["Evento"].ToString();
                    estado = rs["Estado"].ToString();
                    DateTime dDataSys = MainMod.drdatetime(rs["DataSys"]);
                    dDataSys = TimeZone.CurrentTimeZone.ToUniversalTime(dDataSys);
                    string sMessageTime = dDataSys.ToString("yyMMddHH");

                    string sMessageTimeLong = Get_DateTime_Long(dDataSys, false); 
                    sMessageTimeLong = sMessageTimeLong.Replace("<@>", "-");
                    sMessageTimeLong = sMessageTimeLong.Replace("<#>", ":");
                   
                    string l_EOID = rs["EO_ID"].ToString();
                    string l_F_ID = rs["F_ID"].ToString();

                    if (evento.Equals("EPA"))
                    {
                        if (primeiraVolta)
                        {
                            lEPA.Code = rs["Code"].ToString();
                            lEPA.EO_ID = l_EOID;
                            lEPA.F_ID = rs["F_ID"].ToString();
                            lEPA.Event_Time = sMessageTime;
                            lEPA.Message_Time_Long = Get_Message_Time_Long();
                            lEPA.aUI_comment = rs["Comment"].ToString();
                            // The aggregate identifier comes from the first row's Codigo.
                            lEPA.aUI = rs["Codigo"].ToString();
                        }

                        // Rows of other types are read but not added to either list.
                        if (rs["TipoUI"].ToString().Equals("U"))
                        {
                            if (lEPA.Aggregated_UIs1 == null) lEPA.Aggregated_UIs1 = new List<string>();
                            lEPA.Aggregated_UIs1.Add(rs["UI"].ToString()); 
                        }
                        else if (rs["TipoUI"].ToString().Equals("A"))
                        {
                            if (lEPA.Aggregated_UIs2 == null) lEPA.Aggregated_UIs2 = new List<string>();
                            lEPA.Aggregated_UIs2.Add(rs["UI"].ToString()); 
                        }
                       
                    }

                    primeiraVolta = false;
                }
                rs.Close();

                Object objRequest = null;
                // Uses the last row's event; an empty group leaves it empty and the lookup throws,
                // which the catch logs.
                OperationType op = this.mOpTypes[evento];

                if (evento.Equals("EPA"))
                {
                    lEPA.Code = null;
                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(op.Dentsu, ref l_EO_ID, ref l_EO_Code, ref l_F_ID, ref l_M_ID))
                    {
                        lEPA.EO_ID = l_EO_ID;
                        lEPA.F_ID = l_F_ID;
                    }
                    objRequest = lEPA; 
                }

                Service_Response resp = new Service_Response();

                if (!op.Dentsu)
                {
                    resp = (Service_Response)this.mINCMcom.MakeRequest(op.Endpoint, objRequest);
                }
                else
                {
                    resp = (Service_Response)this.mDentsuCom.MakeRequest(op.Endpoint, objRequest, op.DentsuRouter);
                }

                // Same decision as for movements: retry statuses without a uniqueness code keep
                // the group in 'P'.
                if (this.checkHttpStatus_RequestAgain(resp.Status, resp.Code))
                {
                    l_Estado = "P";
                }


                string l_Code = resp.Code;
                if (l_Code != null)
                {
                    if (l_Code.Length == 0)
                    {
                        l_Code = code;
                    }
                }

                StringBuilder sbSqlUpd = new StringBuilder();
                sbSqlUpd.AppendLine("Update Tbc_Composicao Set ");
                sbSqlUpd.AppendLine(" Estado=@Estado");
                sbSqlUpd.AppendLine(", Status=@Status");
                sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                sbSqlUpd.AppendLine(", Code=@CodeUpdate ");

                // Updates every row of the aggregate by its old code, replacing the code with
                // l_Code.
                sbSqlUpd.AppendLine("Where Code=@Code");

                trans = conn.BeginTransaction();
                transStarted = true;

                SqlCommand cmdUpd = new SqlCommand();
                cmdUpd.Connection = conn;
                cmdUpd.Transaction = trans;
                cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = l_Estado;
                cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = resp.Status;
                cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = resp.Req_Status;
                cmdUpd.Parameters.Add("@Code", System.Data.SqlDbType.VarChar, 50).Value = code;
                cmdUpd.Parameters.Add("@CodeUpdate", System.Data.SqlDbType.VarChar, 50).Value = l_Code;
                cmdUpd.CommandText = sbSqlUpd.ToString();
                cmdUpd.ExecuteNonQuery();

				// Na correcção do recebimento d euma resposta sem código, preenche-o com o enviado
				if (resp.Code.Equals(""))
				{
					resp.Code = code;
				}

				// The error log receives the same code that was just written to the rows.
				resp.Code = l_Code;

                this.Insert_ErrorLog(conn, trans, resp);
                trans.Commit();
                transStarted = false;

            }
            catch (Exception ex)
            {
                MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_Composicao", "Proc", EventLogEntryType.Error);
            }
            finally
            {
                if (trans != null)
                {
                    if (transStarted)
                    {
                        trans.Rollback();
                    }
                }
            }

            return retValue;
        }


        /// <summary>
        /// Test helper that sends a transloading (ETL) request with fixed transport values through
        /// mDentsuCom with an empty path and the router flag set. Both lists are CRLF-separated
        /// texts. The response is discarded; the method returns a message when both lists are blank
        /// and an empty string otherwise.
        /// </summary>
        public string TEST_Transloading(string uUis, string aUis)
		{
			

			string retValue = "";
            if (uUis.Trim().Length == 0 && aUis.Trim().Length == 0)
            {
                return "Lista dos Uis Vazia";
            }


            // Splits on "\r\n" only, so lines separated by a bare "\n" stay in one entry.
            string[] taUis = aUis.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] tuUis = uUis.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (aUis.Length == 0 && uUis.Length == 0)
            {
                return "Lista dos uUis e aUis vazia";
            }
            
            string l_EO_ID = "";
			string l_EO_Code = "";
			string l_F_ID = "";
			string l_M_ID = "";
			// Outside test mode EO_ID and F_ID stay empty and are sent that way.
			this.checkEOID(true, ref l_EO_ID, ref l_EO_Code, ref l_F_ID, ref l_M_ID);
            
            string l_MessageTime = System.DateTime.UtcNow.ToString("yyMMddHH");

            ETL_RequestType lEtl = new ETL_RequestType();
            lEtl.EO_ID = l_EO_ID;
            // Destination type 1 with Destination_ID2 taken from the F_ID filled by checkEOID.
            lEtl.Destination_ID1 = 1;
            lEtl.Destination_ID2 = l_F_ID;


            lEtl.Transport_mode = 2;
            lEtl.Transport_vehicle = "20-97-DQ";
            lEtl.Transport_cont1 = 0;
            lEtl.EMCS = 0;

            lEtl.aUIs = new List<string>(taUis);
            lEtl.upUIs = new List<string>(tuUis);

            Service_Response resp = (Service_Response)this.mDentsuCom.MakeRequest("", lEtl, true);

            return retValue;
            
        }

        /// <summary>
        /// Test helper that sends an IRA request with a fixed F_ID and the given CRLF-separated
        /// identifiers as its aUI list, through mDentsuCom with an empty path and the router flag
        /// set. The response is discarded; the method returns a message for an empty list and an
        /// empty string otherwise.
        /// </summary>
        public string TEST_ReportUis(string UisToReport)
        {
			string retValue = "";
            if (UisToReport.Trim().Length == 0)
            {
                return "Lista dos UIS vazia";
            }

            string[] sUuis = UisToReport.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (sUuis.Length == 0 )
            {
                return "Lista dos UIS vazia";
            }

            string l_EO_ID = "";
			string l_EO_Code = "";
			string l_F_ID = "";
			string l_M_ID = "";
			this.checkEOID(true, ref l_EO_ID, ref l_EO_Code, ref l_F_ID, ref l_M_ID);

            string l_MessageTime = System.DateTime.UtcNow.ToString("yyMMddHH");

            IRA_RequestType lIra = new IRA_RequestType();
			lIra.Code = null;
            lIra.F_ID = "DANQ1H44IB3002078572YSHREJCOLW6316418352RCNUEQYTZD";
            lIra.EO_ID = l_EO_ID;
            lIra.Event_Time = l_MessageTime;
            // AddRange appends to the list the request object already holds.
            lIra.aUI.AddRange(sUuis);
            

            Service_Response resp = (Service_Response)this.mDentsuCom.MakeRequest("", lIra, true);
            
            return retValue;
        }

        /// <summary>
        /// Sends one receipt row from Tbc_Recibos as EPR (v1 or v2 by CheckV2) or RCL, reading the
        /// receipt's address parts from MovCliente for v2. The row is then updated by NumRegisto
        /// with the new state, status and code. Returns false on every path.
        /// </summary>
        public bool ProcessaRegisto_Recibos(SqlConnection conn, int numregisto)
        {
            bool retValue = false;

            string evento = "";
            string l_TxCode = "";
            string estado = "";
            string l_Estado = "R";

            EPR_RequestType_v1 lEPR = new EPR_RequestType_v1();
            EPR_RequestType_v2 lEPR2 = new EPR_RequestType_v2();
            RCL_RequestType lRcl = new RCL_RequestType();

            SqlTransaction trans = null;
            bool transStarted = false;

            try
            {
                SqlCommand cmdRead = new SqlCommand();
                cmdRead.Connection = conn;

                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendLine("Select Tbc_Recibos.Estado, Tbc_Recibos.Evento, Tbc_Recibos.Code, Tbc_Recibos.EO_ID, Tbc_Recibos.Event_Time,  ");
                sbSql.AppendLine("Tbc_Recibos.Payment_Date, Tbc_Recibos.Payment_Type, Tbc_Recibos.Payment_Amount, ");
                sbSql.AppendLine("Tbc_Recibos.Payment_Currency, Tbc_Recibos.Payment_Payer1, Tbc_Recibos.Payment_Payer2, Tbc_Recibos.Payer_Name, ");
                sbSql.AppendLine("Tbc_Recibos.Payer_Address, Tbc_Recibos.Payer_CountryReg, ");
                sbSql.AppendLine("Tbc_Recibos.Payer_Tax_N, Tbc_Recibos.Payment_Recipient, Tbc_Recibos.Payment_Invoice, Tbc_Recibos.Invoice_Paid, ");
                sbSql.AppendLine("Tbc_Recibos.Payment_Comment,");
                sbSql.AppendLine("IsNull(Tbc_Recibos.Recall_Code,'') as Recall_Code, IsNull(Tbc_Recibos.Recall_Motivo,0) as Recall_Reason1, ");
                sbSql.AppendLine("IsNull(Tbc_Recibos.Recall_MotivoOutro,'') as Recall_Reason2, ");

				sbSql.AppendLine("IsNull(MovCliente.Morada,'') as MovCliente_Morada, ");
				sbSql.AppendLine("IsNull(MovCliente.Local,'') as MovCliente_Local, ");
				sbSql.AppendLine("IsNull(MovCliente.CodPostal,'') as MovCliente_CodPostal ");

				sbSql.AppendLine("from Tbc_Recibos");
				// Joined on the receipt key, so the address parts describe the receipt document.
				sbSql.AppendLine("Left Outer Join MovCliente on MovCliente.Tipo = Tbc_Recibos.REC_Tipo and MovCliente.Numero = Tbc_Recibos.REC_Numero and MovCliente.Ano = Tbc_Recibos.REC_Ano ");

                sbSql.AppendLine("Where Tbc_Recibos.NumRegisto = @NumRegisto");

                cmdRead.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numregisto;
                cmdRead.CommandText = sbSql.ToString();

                SqlDataReader rs = cmdRead.ExecuteReader();

                if (rs.Read())
                {
                    evento = rs["Evento"].ToString();
                    estado = rs["Estado"].ToString();
                    l_TxCode = rs["Code"].ToString();

                    // Event time comes from the stored Event_Time, converted to UTC and cut to
                    // year, month, day and hour.
                    DateTime dDataSys = MainMod.drdatetime(rs["Event_Time"]);
                    dDataSys = TimeZone.CurrentTimeZone.ToUniversalTime(dDataSys);
                    string EventTime = dDataSys.ToString("yyMMddHH");

                    string sMessageTimeLong = Get_DateTime_Long(dDataSys, false); 
                    sMessageTimeLong = sMessageTimeLong.Replace("<@>", "-");
                    sMessageTimeLong = sMessageTimeLong.Replace("<#>", ":");

                    if (evento.Equals("EPR"))
                    {
                        if (!this.CheckV2())
                        {
                            lEPR.Code = rs["Code"].ToString();
                            lEPR.EO_ID = rs["EO_ID"].ToString();
                            lEPR.Event_Time = EventTime;
                            lEPR.Message_Time_Long = Get_Message_Time_Long();
                            lEPR.Payment_Date = rs["Payment_Date"].ToString();
                            lEPR.Payment_Type = MainMod.drint(rs["Payment_Type"]);
                            lEPR.Payment_Amount = MainMod._drdouble(rs["Payment_Amount"]);
                            lEPR.Payment_Currency = rs["Payment_Currency"].ToString();
                            lEPR.Payment_Payer1 = MainMod.drint(rs["Payment_Payer1"]);
                            lEPR.Payment_Payer2 = rs["Payment_Payer2"].ToString();
                            lEPR.Payer_Name = rs["Payer_Name"].ToString();
                            lEPR.Payer_Address = rs["Payer_Address"].ToString();
                            lEPR.Payer_CountryReg = rs["Payer_CountryReg"].ToString();
                            lEPR.Payer_TAX_N = rs["Payer_Tax_N"].ToString();
                            lEPR.Payment_Recipient = rs["Payment_Recipient"].ToString();
                            lEPR.Payment_Invoice = MainMod.drint(rs["Payment_Invoice"]);
                            lEPR.Invoice_Paid = rs["Invoice_Paid"].ToString();
                            lEPR.Payment_comment = rs["Payment_Comment"].ToString();
                        }
                        else
                        {
                            lEPR2.Code = rs["Code"].ToString();
                            lEPR2.EO_ID = rs["EO_ID"].ToString();
                            lEPR2.Event_Time = EventTime;
                            lEPR2.Message_Time_Long = Get_Message_Time_Long();
                            lEPR2.Payment_Date = rs["Payment_Date"].ToString();
                            lEPR2.Payment_Type = MainMod.drint(rs["Payment_Type"]);
                            lEPR2.Payment_Amount = MainMod._drdouble(rs["Payment_Amount"]);
                            lEPR2.Payment_Currency = rs["Payment_Currency"].ToString();
                            lEPR2.Payment_Payer1 = MainMod.drint(rs["Payment_Payer1"]);
							// v2 sends the payer's operator ID only when the payer is flagged as
							// tax-free EU (Payer1 = 1).
							if (lEPR2.Payment_Payer1 == 1)
							{
								lEPR2.Payment_Payer2 = rs["Payment_Payer2"].ToString();
							}
							lEPR2.Payer_Name = rs["Payer_Name"].ToString();
							// The split address is sent only when a joined address was stored,
							// which InsertRegistosRecibos does only for payers with TaxFreeUE 0.
							if (rs["Payer_Address"].ToString().Trim().Length > 0)
							{
								lEPR2.Payer_Address_1 = rs["MovCliente_Morada"].ToString();
								lEPR2.Payer_Address_2 = rs["MovCliente_Local"].ToString();
								lEPR2.Payer_Address_3 = rs["MovCliente_CodPostal"].ToString();
							}
							lEPR2.Payer_CountryReg = rs["Payer_CountryReg"].ToString();
                            lEPR2.Payer_TAX_N = rs["Payer_Tax_N"].ToString();
                            // v2 always sends the company as recipient, using the EO_ID set above
                            // rather than the stored Payment_Recipient.
                            lEPR2.Payment_Recipient = lEPR2.EO_ID;
                            lEPR2.Payment_Invoice = MainMod.drint(rs["Payment_Invoice"]);
                            lEPR2.Invoice_Paid = rs["Invoice_Paid"].ToString();
                            lEPR2.Payment_comment = rs["Payment_Comment"].ToString();
                        }
                    }
                    else if (evento.Equals("RCL"))
                    {
                        lRcl.Code = rs["Code"].ToString();
                        lRcl.EO_ID = rs["EO_ID"].ToString();
                        lRcl.Message_Time_Long = Get_Message_Time_Long();
                        lRcl.Recall_CODE = rs["Recall_CODE"].ToString();
                        lRcl.Recall_Reason1 = MainMod.drint(rs["Recall_Reason1"]);
                        lRcl.Recall_Reason2 = rs["Recall_Reason2"].ToString();
                        lRcl.Recall_Reason3 = "";
                    }
                }
                rs.Close();

                Object objRequest = null;

                OperationType op = null;

                if (evento.Equals("RCL"))
                {
                    // Receipt recalls use the RCL_D entry, on the same channel as EPR.
                    op = this.mOpTypes["RCL_D"];
                }
                else
                {
                    op = this.mOpTypes[evento];
                }

                if (evento.Equals("EPR"))
                {
					// Both versions drop the code, so the server's answer sets the new code.
					lEPR.Code = null;
					lEPR2.Code = null;

					string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    // Always called with the second channel's flag, matching the EPR and RCL_D
                    // entries.
                    if (this.checkEOID(true, ref l_EO_ID, ref l_EO_Code, ref l_M_ID, ref l_F_ID))
                    {
                        if (!this.CheckV2())
                        {
                            lEPR.EO_ID = l_EO_ID;
                        }
                        else
                        {
                            lEPR2.EO_ID = l_EO_ID;
                        }
                        
                    }
                    if (!this.CheckV2())
                    {
                        objRequest = lEPR;
                    }
                    else
                    {
                        objRequest = lEPR2;
                    }

                }
                else if (evento.Equals("RCL"))
                {
                    lRcl.Code = null;

                    string l_EO_ID = "";
                    string l_EO_Code = "";
                    string l_F_ID = "";
                    string l_M_ID = "";
                    if (this.checkEOID(true, ref l_EO_ID, ref l_EO_Code, ref l_M_ID, ref l_F_ID))
                    {
                        lRcl.EO_ID = l_EO_ID;
                    }
                    objRequest = lRcl;
                }

                Service_Response resp = new Service_Response();

                if (!op.Dentsu)
                {
                    resp = (Service_Response)this.mINCMcom.MakeRequest(op.Endpoint, objRequest);
                }
                else
                {
                    resp = (Service_Response)this.mDentsuCom.MakeRequest(op.Endpoint, objRequest, op.DentsuRouter);
                }

                // Retry statuses without a uniqueness code keep the receipt in 'P'; everything
                // else closes it as 'R'.
                if (this.checkHttpStatus_RequestAgain(resp.Status, resp.Code))
                {
                    l_Estado = "P";
                }

                // The server's code replaces the stored one, and an empty answer keeps the stored
                // code read from the row.
                string l_Code = resp.Code;
                if (l_Code != null)
                {
                    if (l_Code.Length == 0)
                    {
                        l_Code = l_TxCode;
                    }
                }

                StringBuilder sbSqlUpd = new StringBuilder();
                sbSqlUpd.AppendLine("Update Tbc_Recibos Set ");
                sbSqlUpd.AppendLine(" Estado=@Estado");
                sbSqlUpd.AppendLine(", Status=@Status");
                sbSqlUpd.AppendLine(", Req_Status=@Req_Status");
                sbSqlUpd.AppendLine(", Code=@CodeUpdate ");
                // Receipts are updated one row at a time by NumRegisto, unlike movements, which
                // are updated by their shared code.
                sbSqlUpd.AppendLine("Where NumRegisto=@NumRegisto");

                trans = conn.BeginTransaction();
                transStarted = true;

                SqlCommand cmdUpd = new SqlCommand();
                cmdUpd.Connection = conn;
                cmdUpd.Transaction = trans;
                cmdUpd.Parameters.Add("@Estado", System.Data.SqlDbType.VarChar, 1).Value = l_Estado;
                cmdUpd.Parameters.Add("@Status", System.Data.SqlDbType.VarChar, 5).Value = resp.Status;
                cmdUpd.Parameters.Add("@Req_Status", System.Data.SqlDbType.VarChar, 15).Value = resp.Req_Status;
                cmdUpd.Parameters.Add("@NumRegisto", System.Data.SqlDbType.Int).Value = numregisto;
                cmdUpd.Parameters.Add("@CodeUpdate", System.Data.SqlDbType.VarChar, 50).Value = l_Code;
                cmdUpd.CommandText = sbSqlUpd.ToString();
                cmdUpd.ExecuteNonQuery();

				// Na correcção do recebimento d euma resposta sem código, preenche-o com o enviado
				if (resp.Code.Equals(""))
				{
					resp.Code = l_TxCode;
				}

				// The error log shares the transaction with the receipt update, so both commit or
				// roll back together.
				this.Insert_ErrorLog(conn, trans, resp);
                trans.Commit();
                transStarted = false;

            }
            catch (Exception ex)
            {
                CalvaFenCommon.MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "ProcessaRegisto_Recibos", "Proc", System.Diagnostics.EventLogEntryType.Error);
            }
            finally
            {
                if (trans != null)
                {
                    if (transStarted)
                    {
                        trans.Rollback();
                    }
                }
            }

            return retValue;
        }

        #endregion

    }
}
