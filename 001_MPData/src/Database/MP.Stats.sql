-- MP.Stats database schema (T-SQL). Batches are separated by lines holding only GO.
-- Tables AAUL and ODL as MoonPro_STATSContext maps them; for each view the context reads, a
-- table with the view's columns (types as the entity properties) and the view over it; and the
-- six stp_UI_*_GetByFilter procedures behind MpStatsController.Stat*GetAll.
-- Procedure filters: '*' (strings) and -999 (@IdxODL) mean "all"; a filter applies only where
-- the view has a column of that name. Rows come newest first.

-- Operator actions catalogue (icon class and description of each Azione).
CREATE TABLE AAUL
(
    Azione nvarchar(50) NOT NULL DEFAULT ('ND'),
    Class nvarchar(50) NOT NULL DEFAULT (''),
    Descrizione nvarchar(50) NOT NULL DEFAULT (''),
    CONSTRAINT PK_AAUL PRIMARY KEY CLUSTERED (Azione)
);
GO

-- Work orders.
CREATE TABLE ODL
(
    IdxODL int NOT NULL,
    KeyRichiesta nvarchar(50) NOT NULL,
    KeyRichiestaParent nvarchar(50) NOT NULL DEFAULT (''),
    CodArticolo nvarchar(50) NOT NULL,
    CodArticoloParent nvarchar(50) NOT NULL DEFAULT (''),
    IdxMacchina nvarchar(50) NULL,
    DataInizio datetime NULL,
    DataFine datetime NULL,
    DueDate datetime NULL,
    NumPezzi int NOT NULL,
    NumPezziEv int NOT NULL,
    NumPezziRil int NOT NULL,
    NumPezziSca int NOT NULL,
    PzPallet int NULL DEFAULT ((1)),
    TCAssegnato decimal(18, 8) NOT NULL,
    CONSTRAINT PK_ODL_1 PRIMARY KEY CLUSTERED (IdxODL)
);
GO

-- Machines (view v_UI_Macchine).
CREATE TABLE UI_Macchine
(
    IdxMacchina nvarchar(50) NOT NULL,
    CodMacchina nvarchar(50) NULL,
    Nome nvarchar(50) NULL,
    Descrizione nvarchar(50) NULL,
    CONSTRAINT PK_UI_Macchine PRIMARY KEY CLUSTERED (IdxMacchina)
);
GO

-- Articles (view v_UI_AnagArticoli).
CREATE TABLE UI_AnagArticoli
(
    CodArticolo nvarchar(50) NOT NULL,
    DescArticolo nvarchar(250) NOT NULL,
    Disegno nvarchar(50) NOT NULL,
    Tipo nvarchar(50) NOT NULL,
    CONSTRAINT PK_UI_AnagArticoli PRIMARY KEY CLUSTERED (CodArticolo)
);
GO

-- Production diary: machine states within shifts, durations in milliseconds (view v_UI_DDB_Turni).
CREATE TABLE UI_DDB_Turni
(
    IdxStato int NOT NULL,
    IdxMacchina nvarchar(50) NOT NULL,
    CodMacchina nvarchar(50) NULL,
    DataRif datetime NOT NULL,
    Turno nvarchar(5) NOT NULL,
    DataTurnoInizio datetime NULL,
    DataTurnoFine datetime NULL,
    InizioPeriodo datetime NOT NULL,
    FinePeriodo datetime NULL,
    DurataPeriodo bigint NULL,
    InizioStato datetime NOT NULL,
    FineStato datetime NOT NULL,
    DurataStato bigint NULL,
    ClasseTempo nvarchar(50) NULL,
    Descrizione nvarchar(50) NULL,
    IdxODL int NULL,
    KeyRichiesta nvarchar(50) NULL,
    CodArticolo nvarchar(50) NOT NULL,
    pallet nvarchar(20) NULL,
    PzPalletProd int NULL,
    TempoCicloBase decimal(18, 8) NULL,
    TotPzProd int NOT NULL
);
GO

-- Shift efficiency: productive minutes per shift (view v_UI_OEE_Turni).
CREATE TABLE UI_OEE_Turni
(
    IdxMacchina nvarchar(50) NOT NULL,
    CodMacchina nvarchar(50) NULL,
    DataRif datetime NOT NULL,
    Turno nvarchar(5) NOT NULL,
    ClasseTempo nvarchar(50) NULL,
    CodArticolo nvarchar(50) NOT NULL,
    DescArticolo nvarchar(250) NULL,
    totPeriodo decimal(18, 8) NOT NULL,
    TotPz int NULL
);
GO

-- Scrap records (view v_UI_RS).
CREATE TABLE UI_RS
(
    DataOraRif datetime NOT NULL,
    IdxMacchina nvarchar(50) NOT NULL,
    CodMacchina nvarchar(50) NULL,
    IdxODL int NOT NULL,
    KeyRichiesta nvarchar(50) NOT NULL,
    CodArticolo nvarchar(50) NOT NULL,
    Causale nvarchar(50) NOT NULL,
    Descrizione nvarchar(250) NOT NULL,
    Qta int NOT NULL,
    MatrOpr int NOT NULL,
    Nome nvarchar(50) NOT NULL,
    Cognome nvarchar(50) NOT NULL,
    Note nvarchar(250) NOT NULL
);
GO

-- Quality checks (view vRC).
CREATE TABLE UI_RC
(
    IdxControllo int NOT NULL,
    DataOra datetime NOT NULL,
    IdxMacchina nvarchar(50) NOT NULL,
    IdxODL int NOT NULL,
    CodArticolo nvarchar(50) NOT NULL,
    MatrOpr int NOT NULL,
    EsitoOK bit NOT NULL,
    Note nvarchar(250) NOT NULL,
    CONSTRAINT PK_UI_RC PRIMARY KEY CLUSTERED (IdxControllo)
);
GO

-- Operator actions log (view v_UI_UL); Azione is decoded against AAUL by the app.
CREATE TABLE UI_UL
(
    IdxLog int NOT NULL,
    DataOraRif datetime NOT NULL,
    Azione nvarchar(50) NOT NULL,
    IdxMacchina nvarchar(50) NOT NULL,
    CodMacchina nvarchar(50) NULL,
    IdxODL int NOT NULL,
    KeyRichiesta nvarchar(50) NOT NULL,
    CodArticolo nvarchar(50) NOT NULL,
    MatrOpr int NOT NULL,
    Nome nvarchar(50) NOT NULL,
    Cognome nvarchar(50) NOT NULL,
    Qta decimal(18, 8) NOT NULL,
    Valore nvarchar(250) NOT NULL,
    CONSTRAINT PK_UI_UL PRIMARY KEY CLUSTERED (IdxLog)
);
GO

-- Views read by the app.
CREATE VIEW v_UI_Macchine AS
SELECT IdxMacchina, CodMacchina, Nome, Descrizione
FROM UI_Macchine;
GO

CREATE VIEW v_UI_AnagArticoli AS
SELECT CodArticolo, DescArticolo, Disegno, Tipo
FROM UI_AnagArticoli;
GO

CREATE VIEW v_UI_DDB_Turni AS
SELECT IdxStato, IdxMacchina, CodMacchina, DataRif, Turno, DataTurnoInizio, DataTurnoFine,
    InizioPeriodo, FinePeriodo, DurataPeriodo, InizioStato, FineStato, DurataStato, ClasseTempo,
    Descrizione, IdxODL, KeyRichiesta, CodArticolo, pallet, PzPalletProd, TempoCicloBase, TotPzProd
FROM UI_DDB_Turni;
GO

CREATE VIEW v_UI_OEE_Turni AS
SELECT IdxMacchina, CodMacchina, DataRif, Turno, ClasseTempo, CodArticolo, DescArticolo, totPeriodo, TotPz
FROM UI_OEE_Turni;
GO

CREATE VIEW v_UI_RS AS
SELECT DataOraRif, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, Causale, Descrizione,
    Qta, MatrOpr, Nome, Cognome, Note
FROM UI_RS;
GO

CREATE VIEW vRC AS
SELECT IdxControllo, DataOra, IdxMacchina, IdxODL, CodArticolo, MatrOpr, EsitoOK, Note
FROM UI_RC;
GO

CREATE VIEW v_UI_UL AS
SELECT IdxLog, DataOraRif, Azione, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, MatrOpr,
    Nome, Cognome, Qta, Valore
FROM UI_UL;
GO

-- Filtered reads: rows whose date lies between @dataFrom and @dataTo, newest first.
CREATE PROCEDURE stp_UI_RC_GetByFilter
(
    @dataFrom datetime,
    @dataTo datetime,
    @idxMacchina nvarchar(50),
    @IdxODL int,
    @KeyRichiesta nvarchar(50),
    @CodArticolo nvarchar(50)
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT *
    FROM vRC
    WHERE DataOra BETWEEN @dataFrom AND @dataTo
        AND (@idxMacchina = '*' OR IdxMacchina = @idxMacchina)
        AND (@IdxODL = -999 OR IdxODL = @IdxODL)
        AND (@CodArticolo = '*' OR CodArticolo = @CodArticolo)
    ORDER BY DataOra DESC;
END
GO

CREATE PROCEDURE stp_UI_DDBTurni_GetByFilter
(
    @dataFrom datetime,
    @dataTo datetime,
    @idxMacchina nvarchar(50),
    @IdxODL int,
    @KeyRichiesta nvarchar(50),
    @CodArticolo nvarchar(50)
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT *
    FROM v_UI_DDB_Turni
    WHERE InizioPeriodo BETWEEN @dataFrom AND @dataTo
        AND (@idxMacchina = '*' OR IdxMacchina = @idxMacchina)
        AND (@IdxODL = -999 OR IdxODL = @IdxODL)
        AND (@KeyRichiesta = '*' OR KeyRichiesta = @KeyRichiesta)
        AND (@CodArticolo = '*' OR CodArticolo = @CodArticolo)
    ORDER BY InizioPeriodo DESC;
END
GO

CREATE PROCEDURE stp_UI_Odl_GetByFilter
(
    @dataFrom datetime,
    @dataTo datetime,
    @idxMacchina nvarchar(50),
    @IdxODL int,
    @KeyRichiesta nvarchar(50),
    @CodArticolo nvarchar(50)
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT *
    FROM ODL
    WHERE DataInizio BETWEEN @dataFrom AND @dataTo
        AND (@idxMacchina = '*' OR IdxMacchina = @idxMacchina)
        AND (@IdxODL = -999 OR IdxODL = @IdxODL)
        AND (@KeyRichiesta = '*' OR KeyRichiesta = @KeyRichiesta)
        AND (@CodArticolo = '*' OR CodArticolo = @CodArticolo)
    ORDER BY DataInizio DESC;
END
GO

CREATE PROCEDURE stp_UI_RS_GetByFilter
(
    @dataFrom datetime,
    @dataTo datetime,
    @idxMacchina nvarchar(50),
    @IdxODL int,
    @KeyRichiesta nvarchar(50),
    @CodArticolo nvarchar(50)
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT *
    FROM v_UI_RS
    WHERE DataOraRif BETWEEN @dataFrom AND @dataTo
        AND (@idxMacchina = '*' OR IdxMacchina = @idxMacchina)
        AND (@IdxODL = -999 OR IdxODL = @IdxODL)
        AND (@KeyRichiesta = '*' OR KeyRichiesta = @KeyRichiesta)
        AND (@CodArticolo = '*' OR CodArticolo = @CodArticolo)
    ORDER BY DataOraRif DESC;
END
GO

CREATE PROCEDURE stp_UI_TurniOee_GetByFilter
(
    @dataFrom datetime,
    @dataTo datetime,
    @idxMacchina nvarchar(50),
    @IdxODL int,
    @KeyRichiesta nvarchar(50),
    @CodArticolo nvarchar(50)
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT *
    FROM v_UI_OEE_Turni
    WHERE DataRif BETWEEN @dataFrom AND @dataTo
        AND (@idxMacchina = '*' OR IdxMacchina = @idxMacchina)
        AND (@CodArticolo = '*' OR CodArticolo = @CodArticolo)
    ORDER BY DataRif DESC;
END
GO

CREATE PROCEDURE stp_UI_UL_GetByFilter
(
    @dataFrom datetime,
    @dataTo datetime,
    @idxMacchina nvarchar(50),
    @IdxODL int,
    @KeyRichiesta nvarchar(50),
    @CodArticolo nvarchar(50)
)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT *
    FROM v_UI_UL
    WHERE DataOraRif BETWEEN @dataFrom AND @dataTo
        AND (@idxMacchina = '*' OR IdxMacchina = @idxMacchina)
        AND (@IdxODL = -999 OR IdxODL = @IdxODL)
        AND (@KeyRichiesta = '*' OR KeyRichiesta = @KeyRichiesta)
        AND (@CodArticolo = '*' OR CodArticolo = @CodArticolo)
    ORDER BY DataOraRif DESC;
END
GO
