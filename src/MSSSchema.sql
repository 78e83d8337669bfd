-- Base de dados do sistema de vendas: só as tabelas que o MSSSage50c lê.

-- Parâmetros (CFGS50CCoin, CFGPosto, CFGIVAInc, CFGChangeQuote, CFGS50CProprityLot)
CREATE TABLE MSPAR (PARCOD TEXT PRIMARY KEY, PARVAL TEXT NOT NULL DEFAULT '');

-- Bancos
CREATE TABLE MSBAN (BANCOD TEXT PRIMARY KEY, BANDSC TEXT NOT NULL DEFAULT '');

-- Definição dos documentos: DOCDirection 2 e 3 tiram os armazéns do USRACL do vendedor
CREATE TABLE MSDOC (DOCCOD TEXT PRIMARY KEY, DOCDirection INTEGER NOT NULL DEFAULT 0);

-- Vendedores (USR)
CREATE TABLE MSUSR (USRCOD TEXT PRIMARY KEY, USRACL TEXT NOT NULL DEFAULT '', USRS50CCodZona TEXT NOT NULL DEFAULT '',
    USRS50CCodCaixa TEXT NOT NULL DEFAULT '', USRS50CCodBanco TEXT NOT NULL DEFAULT '', USRS50CCodigoConta TEXT NOT NULL DEFAULT '');

-- Mapeamentos de campos: FMField é a coluna sem o prefixo da tabela (UT1 lê CLIUT1); FMUserField 'S'
-- nos campos de utilizador; FMDefValue é o campo do ERP ("Tabela.Campo", ou vários separados por BEL)
CREATE TABLE MSFMAP (FMVersion TEXT NOT NULL, FMERP TEXT NOT NULL, FMTable TEXT NOT NULL, FMField TEXT NOT NULL,
    FMUserField TEXT NOT NULL DEFAULT 'N', FMDefValue TEXT NOT NULL DEFAULT '');
