-- The asset database: tables, seed rows and stored procedures of HRSoftware's meal cards.
CREATE TABLE DNBMst (
    trnno int IDENTITY(1,1) PRIMARY KEY,
    empcode nvarchar(50) NOT NULL UNIQUE,
    name nvarchar(100), design nvarchar(100), department nvarchar(100),
    fromdt nvarchar(10), todt nvarchar(10),
    bf nvarchar(10), lunch nvarchar(10), dinner nvarchar(10),
    sts nvarchar(20), imgpth nvarchar(200),
    crtid nvarchar(50), crtdt datetime, updtid nvarchar(50), updtdt datetime
);
CREATE TABLE DNBTRAN (
    empno nvarchar(50), typ int, punchdt datetime,
    crtdt datetime, crtid nvarchar(50), updtdt datetime, updtid nvarchar(50)
);
CREATE TABLE DNBTYP (id int PRIMARY KEY, descc nvarchar(50));
CREATE TABLE DNBUSERS (usr_id nvarchar(50) PRIMARY KEY, password nvarchar(50));
INSERT INTO DNBTYP (id, descc) VALUES (1, 'Breakfast'), (2, 'Lunch'), (3, 'Dinner');
INSERT INTO DNBUSERS (usr_id, password) VALUES ('admin', 'admin123');
GO
CREATE PROCEDURE SPGETUSERINFO_DNB @USRID nvarchar(50) = NULL, @password nvarchar(50) = NULL
AS
SELECT usr_id FROM asset..DNBUSERS WHERE usr_id = @USRID AND password = @password;
GO
CREATE PROCEDURE SP_VWDNBMST
AS
SELECT trnno, empcode, name, design, department, fromdt, todt, bf, lunch, dinner, sts FROM asset..DNBMst ORDER BY trnno;
GO
CREATE PROCEDURE sp_addedit_DNBMst @trnno int = 0, @empcode nvarchar(50), @name nvarchar(100) = NULL,
    @design nvarchar(100) = NULL, @department nvarchar(100) = NULL, @fromdt nvarchar(10) = NULL, @todt nvarchar(10) = NULL,
    @bf nvarchar(10) = NULL, @lunch nvarchar(10) = NULL, @dinner nvarchar(10) = NULL, @crtid nvarchar(50) = NULL,
    @updtid nvarchar(50) = NULL, @sts nvarchar(20) = NULL, @imgpth nvarchar(200) = NULL
AS
UPDATE asset..DNBMst SET empcode = @empcode, name = @name, design = @design, department = @department, fromdt = @fromdt, todt = @todt,
    bf = @bf, lunch = @lunch, dinner = @dinner, sts = COALESCE(@sts, sts), imgpth = COALESCE(@imgpth, imgpth),
    updtid = @updtid, updtdt = getdate()
WHERE trnno = @trnno OR (@trnno = 0 AND empcode = @empcode);
INSERT INTO asset..DNBMst (empcode, name, design, department, fromdt, todt, bf, lunch, dinner, sts, imgpth, crtid, crtdt, updtid, updtdt)
SELECT @empcode, @name, @design, @department, @fromdt, @todt, @bf, @lunch, @dinner, @sts, @imgpth, @crtid, getdate(), @updtid, getdate()
WHERE NOT EXISTS (SELECT 1 FROM asset..DNBMst WHERE empcode = @empcode);
GO
CREATE PROCEDURE DNBEMPDTL @empno nvarchar(50) = NULL
AS
SELECT t.empno, m.name, m.design, m.department, t.punchdt AS Dt, y.descc AS TypName
FROM asset..DNBTRAN t JOIN asset..DNBMst m ON m.empcode = t.empno JOIN asset..DNBTYP y ON y.id = t.typ
WHERE t.empno = @empno ORDER BY t.punchdt;
GO
CREATE PROCEDURE ZENMETROSpcardprint @empcode nvarchar(50) = NULL
AS
SELECT empcode, name, design, department, fromdt, todt, bf, lunch, dinner, imgpth FROM asset..DNBMst WHERE empcode = @empcode;
GO
