-- JalridorTabacoComSrv: the tables and columns of a company's database that the service
-- reads and writes, and the rows it must find (Tbc_EventType, Tbc_Status).
-- Run it in the company's database (tsql: see README.md).

-- Configuration
Create Table Tbc_Config (
    INCMIdentificacao varchar(100), INCMChave varchar(500), INCMEnderecoServico varchar(300),
    INCMEnderecoAutentica varchar(300), INCMToken varchar(2000),
    DentsuIdentificacao varchar(100), DentsuChave varchar(500), DentsuEnderecoServico varchar(300),
    DentsuEnderecoAutentica varchar(300), DentsuToken varchar(2000), DentsuEnderecoServicoRouter varchar(300)
);
Create Table ParamGeral (ContribuinteEmpresa varchar(20));
Create Table Tbc_EventType (Codigo varchar(5) primary key, Prioridade int);
Create Table Tbc_Status (Codigo varchar(5) primary key, Descricao varchar(200), Sucesso int);

-- Requests to the ID issuer
Create Table Tbc_RegistosEO (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    Status varchar(5), Req_Status varchar(30), EO_Cliente varchar(10), EO_ID varchar(50), EO_Code varchar(50),
    EO_Profile varchar(50), EO_Name1 varchar(500), EO_Name2 varchar(500), EO_Address varchar(500),
    EO_StreetNumber varchar(30), EO_StreetFraction varchar(30), EO_PostalCode varchar(30), EO_City varchar(100),
    EO_AddressInfo varchar(500), EO_CountryReg varchar(2), EO_Email varchar(320),
    VAT_R int, VAT_N varchar(30), TAX_N varchar(30), EO_ExciseNumber1 int, EO_ExciseNumber2 varchar(30),
    OtherEOID_R int, OtherEOID_N varchar(500), Reg_3RD int, Reg_EOID varchar(50), EO_OtherID varchar(50)
);
Create Table Tbc_RegistosInst (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    Status varchar(5), Req_Status varchar(30), EO_Cliente varchar(10), Identifica varchar(100), F_Facultado int,
    F_ID varchar(50), GLN varchar(20), F_Address varchar(300), F_StreetNumber varchar(10), F_StreetFraction varchar(20),
    F_PostalCode varchar(10), F_City varchar(100), F_District varchar(100), F_Country varchar(2), F_AddressInfo varchar(300),
    F_Type int, F_Type_Other varchar(100), F_Status int, F_ExciseNumber1 int, F_ExciseNumber2 varchar(30),
    OtherFID_R int, OtherFID_N varchar(500), TipoRegisto varchar(30), F_ClienteArm varchar(10), Rota varchar(20),
    ActServico int, PrevFID_B int, PrevFID_ID varchar(50)
);
Create Table Tbc_PedidosInf (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    TAX_N varchar(30), EO_ID varchar(50), F_ID varchar(50)
);
Create Table Tbc_PedidosComposicao (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    Status varchar(5), Req_Status varchar(30), DataSys datetime, EO_ID varchar(50), F_ID varchar(50),
    NumCodigos int, EAN varchar(20), Motivo int, MotivoOutro varchar(300), Recall_CODE varchar(50),
    RUI_CODE varchar(50), RET_Codigos text
);

-- Events for the router
Create Table Tbc_Composicao (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    Status varchar(5), Req_Status varchar(30), DataSys datetime, EO_ID varchar(50), F_ID varchar(50),
    Codigo varchar(100), TipoUI varchar(1), UI varchar(100), Observa varchar(300)
);
Create Table Tbc_Movimentos (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    Status varchar(5), Req_Status varchar(30), DataSys datetime, EO_ID varchar(50), F_ID varchar(50),
    Tipo varchar(10), Numero int, Ano int, TipoUI varchar(1), Leitura varchar(100), ProdutoWEuroGest varchar(50),
    Palete varchar(50), EAN varchar(20), CProduto varchar(50), NumSerie varchar(100), Lote varchar(50),
    EventoEstado varchar(10), TipoDesactivacao int, TipoDesactivacaoOutro varchar(300), Utilizador varchar(30),
    ProcVend_Estado varchar(1), ProcVend_Evento2 varchar(5), Order_Number varchar(50), Order_Date varchar(20),
    ProductReturn int, DocCorrecao int, Recall_CODE varchar(50), Recall_Motivo varchar(10),
    Recall_MotivoOutro varchar(300), EnviadoServer int
);
Create Table Tbc_FechaDocs (
    Tipo varchar(10), Numero int, Ano int, Destino int, Instalacoes varchar(500), F_Address varchar(300),
    Transporte int, TransporteID varchar(50), ContentorID varchar(50), NumOpLog varchar(50),
    CodRefAdmin varchar(50), CodAcompSimpl varchar(50), NumRefAdua varchar(50), Observa varchar(300)
);
Create Table Tbc_Recibos (
    NumRegisto int identity(1,1) primary key, Estado varchar(1), Evento varchar(5), Code varchar(50),
    Status varchar(5), Req_Status varchar(30), EO_ID varchar(50), Event_Time datetime, Payment_Date varchar(10),
    Payment_Type varchar(1), Payment_Amount decimal(18,2), Payment_Currency varchar(3), Payment_Payer1 varchar(1),
    Payment_Payer2 varchar(50), Payer_Name varchar(200), Payer_Address varchar(500), Payer_CountryReg varchar(2),
    Payer_TAX_N varchar(30), Payment_Recipient varchar(50), Payment_Invoice varchar(1), Invoice_Paid varchar(50),
    Payment_Comment varchar(300), REC_Tipo varchar(10), REC_Numero int, REC_Ano int,
    FAC_Tipo varchar(10), FAC_Numero int, FAC_Ano int, Recall_CODE varchar(50), Recall_Motivo varchar(10),
    Recall_MotivoOutro varchar(300)
);

-- Answers and logs
Create Table Tbc_ErrorLog (
    Code varchar(50), Error_InternalID text, Error_Code text, Error_Descr text, DataSys datetime
);
Create Table Tbc_PedidosLog (Code varchar(50), Request text, Response text, DataSys datetime);

-- The ERP's documents that the payments and movements read
Create Table MovCliente (
    Tipo varchar(10), Numero int, Ano int, Estado varchar(1), Data varchar(10), DataSys datetime,
    Descricao varchar(200), Morada varchar(300), CodPostal varchar(20), Local varchar(100), Pais varchar(2),
    Contribuinte varchar(30), NumDocAT varchar(60), TotalDoc decimal(18,2), Iva decimal(18,2),
    Cambio varchar(5), PagaComo varchar(5), TipoMovClassifica varchar(5), Armazem varchar(10)
);
Create Table DadosTransporte (
    Tipo varchar(10), Numero int, Ano int, Data_Inicio varchar(10), Hora_Inicio varchar(5),
    Descarga_Morada varchar(300), Descarga_Localidade varchar(100), Descarga_CodPostal varchar(20), Descarga_Pais varchar(2)
);
Create Table Atribui (
    Tipo0 varchar(10), Num0 int, Ano0 int, Tipo1 varchar(10), Num1 int, Ano1 int, Avalor decimal(18,2)
);
Create Table TabTipoMov (Codigo varchar(10), Modulo varchar(2), Recibo int, AfectaCli varchar(2));
Create Table PagaComo (Codigo varchar(5), ClassificaSaft varchar(2));
Create Table TabPais (Codigo varchar(2), TaxFreeUE int);
Create Table Cambios (Codigo varchar(5), ISO4217 varchar(3));

-- Rows the service must find
Insert Into Tbc_EventType (Codigo, Prioridade) Values
    ('EPA', 90), ('EDP', 80), ('EDX', 80), ('ERP', 70), ('EUD', 60), ('EVR', 50),
    ('EIV', 40), ('EPO', 40), ('EPR', 30), ('IDA', 20), ('RCL', 10);
Insert Into Tbc_Status (Codigo, Descricao, Sucesso) Values
    ('202', 'Pedido aceite', 1),
    ('400', 'Pedido mal formatado / Dados de entrada inválidos', 0),
    ('401', 'Não autorizado', 0),
    ('403', 'Proibido', 0);
GO
