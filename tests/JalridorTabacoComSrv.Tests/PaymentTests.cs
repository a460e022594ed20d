/*
 * Tests that receipts and cash invoices become payment rows in Tbc_Recibos that are sent as EPR
 * and answered 202 under both message versions. It also tests that an RCL recall of an accepted
 * payment is answered 202. CompanyWithPayments builds the documents: the document types, the
 * payment methods, the invoices with their movements, and an Atribui row that links the receipt to
 * the invoice it pays. Each test then sends rows on the timer through RunUntil and counts the
 * payment rows by their columns.
 */
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class PaymentTests
    {
        // A receipt RC 1/2026 paying the invoice FT 1/2026, and the cash invoice FS 2/2026, both with movements
        private static string CompanyWithPayments()
        {
            string db = StandIns.NewConfiguredCompany();
            string[] company = StandIns.RegisterCompany(db);
            // RC is marked as a receipt (Recibo 1). FT and FS are not receipts, and they differ in
            // AfectaCli ('S+' and 'NA').
            StandIns.Execute(db, "Insert Into TabTipoMov (Codigo, Modulo, Recibo, AfectaCli) Values ('RC', 'CL', 1, ''), ('FT', 'FC', 0, 'S+'), ('FS', 'FC', 0, 'NA')");
            StandIns.Execute(db, "Insert Into PagaComo (Codigo, ClassificaSaft) Values ('TB', 'TB'), ('NU', 'NU')");
            StandIns.Execute(db, "Insert Into TabPais (Codigo, TaxFreeUE) Values ('PT', 0)");
            StandIns.Execute(db, "Insert Into Cambios (Codigo, ISO4217) Values ('EUR', 'EUR')");
            StandIns.Execute(db, "Insert Into MovCliente (Tipo, Numero, Ano, Estado, Data, DataSys, Descricao, Morada, CodPostal, Local, Pais, Contribuinte, " +
                "NumDocAT, TotalDoc, Iva, Cambio, PagaComo, TipoMovClassifica) Values " +
                "('FT', 1, 2026, 'N', '2026-12-01', GETDATE(), 'Cliente', 'Rua A 1', '1000-001', 'Lisboa', 'PT', '123456789', 'FT A/1', 123, 23, 'EUR', 'TB', 'FT'), " +
                "('RC', 1, 2026, 'N', '2026-12-05', GETDATE(), 'Cliente', 'Rua A 1', '1000-001', 'Lisboa', 'PT', '123456789', 'RC A/1', 123, 0, 'EUR', 'TB', 'RC'), " +
                "('FS', 2, 2026, 'N', '2026-12-06', GETDATE(), 'Cliente', 'Rua A 1', '1000-001', 'Lisboa', 'PT', '123456789', 'FS A/2', 61.5, 11.5, 'EUR', 'NU', 'FS')");
            // Links receipt RC 1/2026 to invoice FT 1/2026 for the invoice's whole total of 123.
            StandIns.Execute(db, "Insert Into Atribui (Tipo0, Num0, Ano0, Tipo1, Num1, Ano1, Avalor) Values ('RC', 1, 2026, 'FT', 1, 2026, 123)");
            // Each invoice already has a finished EDP movement (Estado 'R') for the company's
            // EO_ID and F_ID.
            StandIns.Execute(db, "Insert Into Tbc_Movimentos (Estado, Evento, Code, DataSys, EO_ID, F_ID, Tipo, Numero, Ano, TipoUI, NumSerie, Palete) " +
                "Values ('R', 'EDP', 'MOV-1', GETDATE(), @p0, @p1, 'FT', 1, 2026, 'U', 'UI1', ''), ('R', 'EDP', 'MOV-2', GETDATE(), @p0, @p1, 'FS', 2, 2026, 'U', 'UI2', '')",
                company[0], company[1]);
            return db;
        }

        [Theory]
        [InlineData(StandIns.V1)]
        [InlineData("2019-05-20")]
        public void ReceiptsAndCashInvoices_BecomePaymentsSentAsEpr(string dataMuda_v2)
        {
            string db = CompanyWithPayments();

            // Runs the timer until two payment rows have Estado 'R', one for the receipt and one
            // for the cash invoice.
            StandIns.RunUntil(StandIns.NewEmpresa(db, false, dataMuda_v2), db, "Tbc_Recibos Where Estado='R'", 2);

            // The receipt's row must name FT as the paid invoice, with the Atribui amount of 123,
            // Payment_Type '1' and the invoice's NumDocAT 'FT A/1' as Invoice_Paid.
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_Recibos Where REC_Tipo='RC' and FAC_Tipo='FT' and Payment_Amount=123 and Payment_Type='1' and Invoice_Paid='FT A/1' and Status='202'"));
            // The cash invoice pays itself, so FS appears as both REC_Tipo and FAC_Tipo, with its
            // total of 61.5 and Payment_Type '3'.
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_Recibos Where REC_Tipo='FS' and FAC_Tipo='FS' and Payment_Amount=61.5 and Payment_Type='3' and Status='202'"));
        }

        [Fact]
        public void Rcl_RecallsAPaymentTheRouterAccepted()
        {
            string db = CompanyWithPayments();
            StandIns.RunUntil(StandIns.NewEmpresa(db, false, StandIns.V1), db, "Tbc_Recibos Where Estado='R'", 2);
            // Copies the accepted receipt row's EO_ID into a new pending RCL row and its Code into
            // Recall_CODE; the new row gets a fresh Code.
            StandIns.Execute(db, "Insert Into Tbc_Recibos (Estado, Evento, Code, EO_ID, Event_Time, Recall_CODE, Recall_Motivo, Recall_MotivoOutro) " +
                "Select 'P', 'RCL', NEWID(), EO_ID, GETDATE(), Code, '1', '' From Tbc_Recibos Where REC_Tipo='RC'");

            StandIns.RunUntil(StandIns.NewEmpresa(db, false, StandIns.V1), db, "Tbc_Recibos Where Evento='RCL' and Estado='R'");

            Assert.Equal("202", StandIns.Scalar(db, "Select Status From Tbc_Recibos Where Evento='RCL'"));
        }
    }
}
