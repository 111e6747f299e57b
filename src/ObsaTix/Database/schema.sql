-- Tables read by Page_Login, with the columns it reads.
CREATE TABLE cynovoMQ_RemoteSites (
    rsSiteName nvarchar(50) NOT NULL PRIMARY KEY,
    rsSiteURL nvarchar(200),
    rsSQLconnStr nvarchar(500),
    rsSiteNSC nvarchar(200),
    rsSiteDFC nvarchar(200),
    rsFTPaddress nvarchar(200),
    rsFTPpath nvarchar(200),
    rsFTPuser nvarchar(50),
    rsFTPpassword nvarchar(50),
    rsConnType nvarchar(20)
);

CREATE TABLE cynovoMQ_Product (
    veProductName nvarchar(100) NOT NULL,
    veCompany nvarchar(50) NOT NULL,
    veSignReason nvarchar(200),
    veSignLocation nvarchar(200),
    veIssuerName nvarchar(200),
    veProductVersion nvarchar(20),
    veEnableOldVersion nvarchar(1),
    veStatus nvarchar(1),
    PRIMARY KEY (veProductName, veCompany)
);

CREATE TABLE cynovoMQ_CompanyData (
    dataCompany nvarchar(50) NOT NULL PRIMARY KEY,
    dataLocalShareFolder nvarchar(200),
    dataLocalHelper nvarchar(200)
);

CREATE TABLE secUsuarios (
    idUser nvarchar(50) NOT NULL PRIMARY KEY,
    Password nvarchar(200) NOT NULL,
    Apellido nvarchar(50),
    Nombre nvarchar(50),
    idEmpresa int,
    idSucursal int,
    Estado bit NOT NULL
);
