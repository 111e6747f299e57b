-- First data. No cynovoMQ_Product row: the product-company control record is supplied by the maker.
INSERT INTO cynovoMQ_RemoteSites (rsSiteName, rsSiteURL, rsSQLconnStr, rsSiteNSC, rsSiteDFC, rsFTPaddress, rsFTPpath, rsFTPuser, rsFTPpassword, rsConnType)
VALUES ('ObsaTix', '', 'Data Source=127.0.0.1,1433;Initial Catalog=ObsaTix;User ID=obsatix;Password=obsatix', '', '', '', '', '', '', '');
INSERT INTO cynovoMQ_RemoteSites (rsSiteName, rsSiteURL, rsSQLconnStr, rsSiteNSC, rsSiteDFC, rsFTPaddress, rsFTPpath, rsFTPuser, rsFTPpassword, rsConnType)
VALUES ('localConn', '', 'Data Source=127.0.0.1,1433;Initial Catalog=ObsaTix;User ID=obsatix;Password=obsatix', '', '', '', '', '', '', '');

INSERT INTO cynovoMQ_CompanyData (dataCompany, dataLocalShareFolder, dataLocalHelper) VALUES ('ObsaTix', '', '');
INSERT INTO cynovoMQ_CompanyData (dataCompany, dataLocalShareFolder, dataLocalHelper) VALUES ('localConn', '', '');

-- User admin, password admin123 (hash made by PasswordUtil.GetHash).
INSERT INTO secUsuarios (idUser, Password, Apellido, Nombre, idEmpresa, idSucursal, Estado)
VALUES ('admin', 'lDXLoF2nQQmMVf7SA3BfXmn2KXmBNO7YoN3p8haOC8Vcpd2qWJ3V8cW9ZLJxX87eXeUKH7jUuDHNgDq+GyTiPSy0cOCV', 'Administrador', 'Sistema', 1, 1, 1);
