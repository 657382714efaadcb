-- Sample data for the MP.Stats schema (001_MPData/src/Database/MP.Stats.sql), for the SQL Server
-- stand-in in this folder (development and tests, where no SQL Server can run); it runs on a real
-- SQL Server too. Dates lie around 2026-12-13: most within the 7 days before it, a few older.

INSERT INTO AAUL (Azione, Class, Descrizione) VALUES
    ('LOGIN', 'fas fa-sign-in-alt', 'Login operatore'),
    ('LOGOUT', 'fas fa-sign-out-alt', 'Logout operatore'),
    ('START_ODL', 'fas fa-play', 'Avvio ODL'),
    ('STOP_ODL', 'fas fa-stop', 'Chiusura ODL'),
    ('SCARTO', 'fas fa-trash-alt', 'Dichiarazione scarto');

INSERT INTO UI_Macchine (IdxMacchina, CodMacchina, Nome, Descrizione) VALUES
    ('M01', 'TOR-01', 'Tornio 1', 'Tornio CNC'),
    ('M02', 'FRE-02', 'Fresa 2', 'Centro di lavoro'),
    ('M03', 'PRE-03', 'Pressa 3', 'Pressa idraulica');

INSERT INTO UI_AnagArticoli (CodArticolo, DescArticolo, Disegno, Tipo) VALUES
    ('A100', 'Flangia DN50', 'DIS-100', 'PF'),
    ('A200', 'Albero motore', 'DIS-200', 'PF'),
    ('B300', 'Boccola bronzo', 'DIS-300', 'SL'),
    ('C400', 'Staffa acciaio', 'DIS-400', 'SL');

INSERT INTO ODL (IdxODL, KeyRichiesta, KeyRichiestaParent, CodArticolo, CodArticoloParent, IdxMacchina,
    DataInizio, DataFine, DueDate, NumPezzi, NumPezziEv, NumPezziRil, NumPezziSca, PzPallet, TCAssegnato) VALUES
    (1001, 'ORD-2026-101', '', 'A100', '', 'M01', '2026-12-09T06:00:00', '2026-12-11T14:00:00', '2026-12-12T00:00:00', 500, 500, 496, 4, 50, 42.5),
    (1002, 'ORD-2026-102', '', 'A200', '', 'M02', '2026-12-11T06:00:00', NULL, '2026-12-18T00:00:00', 300, 120, 118, 2, 20, 95.25),
    (1003, 'ORD-2026-103', 'KIT-2026-010', 'B300', 'A200', 'M03', '2026-12-12T14:00:00', NULL, '2026-12-20T00:00:00', 1000, 350, 347, 3, 100, 12),
    (1004, 'KIT-2026-010', '', 'C400', '', 'M02', '2026-10-15T06:00:00', '2026-10-20T22:00:00', '2026-10-25T00:00:00', 200, 200, 200, 0, NULL, 60);

INSERT INTO UI_DDB_Turni (IdxStato, IdxMacchina, CodMacchina, DataRif, Turno, DataTurnoInizio, DataTurnoFine, InizioPeriodo,
    FinePeriodo, DurataPeriodo, InizioStato, FineStato, DurataStato, ClasseTempo, Descrizione, IdxODL, KeyRichiesta,
    CodArticolo, pallet, PzPalletProd, TempoCicloBase, TotPzProd) VALUES
    (1, 'M01', 'TOR-01', '2026-12-10T00:00:00', 'T1', '2026-12-10T06:00:00', '2026-12-10T14:00:00', '2026-12-10T06:00:00', '2026-12-10T11:30:00', 19800000, '2026-12-10T06:00:00', '2026-12-10T11:30:00', 19800000, 'PROD', 'Produzione', 1001, 'ORD-2026-101', 'A100', 'P01', 50, 42.5, 460),
    (2, 'M01', 'TOR-01', '2026-12-10T00:00:00', 'T1', '2026-12-10T06:00:00', '2026-12-10T14:00:00', '2026-12-10T11:30:00', '2026-12-10T14:00:00', 9000000, '2026-12-10T11:30:00', '2026-12-10T14:00:00', 9000000, 'FERMO', 'Fermo macchina', 1001, 'ORD-2026-101', 'A100', 'P02', 50, 42.5, 0),
    (3, 'M02', 'FRE-02', '2026-12-11T00:00:00', 'T1', '2026-12-11T06:00:00', '2026-12-11T14:00:00', '2026-12-11T06:00:00', '2026-12-11T07:15:00', 4500000, '2026-12-11T06:00:00', '2026-12-11T07:15:00', 4500000, 'SETUP', 'Attrezzaggio', 1002, 'ORD-2026-102', 'A200', NULL, NULL, 95.25, 0),
    (4, 'M02', 'FRE-02', '2026-12-11T00:00:00', 'T1', '2026-12-11T06:00:00', '2026-12-11T14:00:00', '2026-12-11T07:15:00', '2026-12-11T14:00:00', 24300000, '2026-12-11T07:15:00', '2026-12-11T14:00:00', 24300000, 'PROD', 'Produzione', 1002, 'ORD-2026-102', 'A200', 'P01', 20, 95.25, 120),
    (5, 'M03', 'PRE-03', '2026-12-12T00:00:00', 'T2', '2026-12-12T14:00:00', '2026-12-12T22:00:00', '2026-12-12T14:00:00', NULL, NULL, '2026-12-12T14:00:00', '2026-12-12T22:00:00', 28800000, 'PROD', 'Produzione', 1003, 'ORD-2026-103', 'B300', 'P01', 100, 12, 350),
    (6, 'M02', 'FRE-02', '2026-10-16T00:00:00', 'T3', '2026-10-16T22:00:00', '2026-10-17T06:00:00', '2026-10-16T22:00:00', '2026-10-17T06:00:00', 28800000, '2026-10-16T22:00:00', '2026-10-17T06:00:00', 28800000, 'PROD', 'Produzione', 1004, 'KIT-2026-010', 'C400', NULL, NULL, 60, 200);

INSERT INTO UI_OEE_Turni (IdxMacchina, CodMacchina, DataRif, Turno, ClasseTempo, CodArticolo, DescArticolo, totPeriodo, TotPz) VALUES
    ('M01', 'TOR-01', '2026-12-10T00:00:00', 'T1', 'PROD', 'A100', 'Flangia DN50', 330, 460),
    ('M01', 'TOR-01', '2026-12-11T00:00:00', 'T1', 'PROD', 'A100', 'Flangia DN50', 412.5, 36),
    ('M02', 'FRE-02', '2026-12-11T00:00:00', 'T1', 'PROD', 'A200', 'Albero motore', 405, 120),
    ('M02', 'FRE-02', '2026-12-12T00:00:00', 'T2', 'PROD', 'A200', 'Albero motore', 240.75, NULL),
    ('M03', 'PRE-03', '2026-12-12T00:00:00', 'T2', 'PROD', 'B300', 'Boccola bronzo', 456, 350),
    ('M03', 'PRE-03', '2026-12-13T00:00:00', 'T1', 'PROD', 'B300', NULL, 120, 90),
    ('M02', 'FRE-02', '2026-10-16T00:00:00', 'T3', 'PROD', 'C400', 'Staffa acciaio', 480, 200);

INSERT INTO UI_RS (DataOraRif, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, Causale, Descrizione,
    Qta, MatrOpr, Nome, Cognome, Note) VALUES
    ('2026-12-10T09:12:00', 'M01', 'TOR-01', 1001, 'ORD-2026-101', 'A100', 'DIM', 'Fuori quota', 3, 101, 'Mario', 'Rossi', ''),
    ('2026-12-10T13:40:00', 'M01', 'TOR-01', 1001, 'ORD-2026-101', 'A100', 'SUP', 'Difetto superficiale', 1, 101, 'Mario', 'Rossi', 'Rigatura'),
    ('2026-12-11T10:05:00', 'M02', 'FRE-02', 1002, 'ORD-2026-102', 'A200', 'DIM', 'Fuori quota', 2, 102, 'Luca', 'Bianchi', ''),
    ('2026-12-12T16:30:00', 'M03', 'PRE-03', 1003, 'ORD-2026-103', 'B300', 'MAT', 'Materiale difettoso', 3, 103, 'Anna', 'Verdi', 'Lotto 42');

INSERT INTO UI_RC (IdxControllo, DataOra, IdxMacchina, IdxODL, CodArticolo, MatrOpr, EsitoOK, Note) VALUES
    (1, '2026-12-10T07:00:00', 'M01', 1001, 'A100', 101, 1, 'Primo pezzo'),
    (2, '2026-12-10T12:00:00', 'M01', 1001, 'A100', 101, 0, 'Diametro fuori tolleranza'),
    (3, '2026-12-11T08:00:00', 'M02', 1002, 'A200', 102, 1, ''),
    (4, '2026-12-12T15:00:00', 'M03', 1003, 'B300', 103, 1, 'Primo pezzo'),
    (5, '2026-12-13T07:30:00', 'M03', 1003, 'B300', 103, 0, 'Bava sul bordo'),
    (6, '2026-10-16T23:00:00', 'M02', 1004, 'C400', 102, 1, '');

INSERT INTO UI_UL (IdxLog, DataOraRif, Azione, IdxMacchina, CodMacchina, IdxODL, KeyRichiesta, CodArticolo, MatrOpr,
    Nome, Cognome, Qta, Valore) VALUES
    (1, '2026-12-10T05:55:00', 'LOGIN', 'M01', 'TOR-01', 1001, 'ORD-2026-101', 'A100', 101, 'Mario', 'Rossi', 0, 'Turno T1'),
    (2, '2026-12-10T06:00:00', 'START_ODL', 'M01', 'TOR-01', 1001, 'ORD-2026-101', 'A100', 101, 'Mario', 'Rossi', 500, 'ORD-2026-101'),
    (3, '2026-12-10T13:40:00', 'SCARTO', 'M01', 'TOR-01', 1001, 'ORD-2026-101', 'A100', 101, 'Mario', 'Rossi', 1, 'SUP'),
    (4, '2026-12-11T14:00:00', 'STOP_ODL', 'M01', 'TOR-01', 1001, 'ORD-2026-101', 'A100', 101, 'Mario', 'Rossi', 496, 'ORD-2026-101'),
    (5, '2026-12-11T06:02:00', 'LOGIN', 'M02', 'FRE-02', 1002, 'ORD-2026-102', 'A200', 102, 'Luca', 'Bianchi', 0, 'Turno T1'),
    (6, '2026-12-12T14:01:00', 'CAMBIO_PALLET', 'M03', 'PRE-03', 1003, 'ORD-2026-103', 'B300', 103, 'Anna', 'Verdi', 2.5, 'P01 -> P02'),
    (7, '2026-12-13T06:30:00', 'LOGOUT', 'M03', 'PRE-03', 1003, 'ORD-2026-103', 'B300', 103, 'Anna', 'Verdi', 0, '');
