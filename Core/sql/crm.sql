-- Main database (settings.mainDbName): the customer-card tables that EntityFramework maps from
-- CRM_Types (Contact, Company, BankInfo, Account). Quoted, case-sensitive names as EF writes them;
-- "Id" is the serial key EF reads back after an insert. Strings are nullable text; int, bool and
-- DateTime are NOT NULL. There are no foreign keys: "CompanyIDs" is a comma list of company ids,
-- "Accounts"."CompanyID"/"BankInfoID" are ids and "CurrencyID" is the Currency enum's number.
CREATE TABLE public."Contacts" (
    "Id" serial PRIMARY KEY,
    "Titleoffcourtesy" text,
    "Firstname" text,
    "Middlename" text,
    "Lastname" text,
    "Title" text,
    "Customerid" integer NOT NULL DEFAULT 0,
    "Company" text,
    "CompanyIDs" text,
    "Phone1" text,
    "Phone2" text,
    "HomePhone" text,
    "Phonemobile1" text,
    "Phonemobile2" text,
    "Fax" text,
    "Email" text,
    "Emailalt" text,
    "Skype" text,
    "Whatsup" text,
    "Telegram" text,
    "Viber" text,
    "Othermessenger" text,
    "Photo" bytea,
    "Territory" text,
    "Region" text,
    "Country" text,
    "Postindex" text,
    "City" text,
    "Address" text,
    -- the three columns Core.CheckDbUpdates adds to an older table, as it adds them
    "Birthday" date NOT NULL DEFAULT '1920-01-01',
    "Comment" text DEFAULT '',
    "Idno" text DEFAULT ''
);

CREATE TABLE public."Companies" (
    "Id" serial PRIMARY KEY,
    "Name" text,
    "RespPerson" text,
    "Nick" text,
    "FiscID" text,
    "VAT_ID" text,
    "KPP" text,
    "OKPO" text,
    "OGRN" text,
    "PhoneMain" text,
    "PhoneMainExt" text,
    "FaxMain" text,
    "EmailMain" text,
    "EmailAlt" text,
    "Reputation" integer NOT NULL DEFAULT 0,
    "IsBillingAdrTheSame" boolean NOT NULL DEFAULT false,
    "IsShippingAdrTheSame" boolean NOT NULL DEFAULT false,
    "Ship_Territory" text,
    "Ship_Region" text,
    "Ship_Country" text,
    "Ship_Postindex" text,
    "Ship_City" text,
    "Ship_Address" text,
    "Ship_Building" text,
    "Ship_OfficeAppt" text,
    "ProfileTableId" text,
    "Logo" bytea,
    "IsMy" boolean NOT NULL DEFAULT false,
    "IsDefault" boolean NOT NULL DEFAULT false,
    "Territory" text,
    "Region" text,
    "Country" text,
    "Postindex" text,
    "City" text,
    "Address" text
);

CREATE TABLE public."Banks" (
    "Id" serial PRIMARY KEY,
    "Name" text,
    "BankID" text,
    "IntermediaryBankId" integer NOT NULL DEFAULT 0,
    "Territory" text,
    "Region" text,
    "Country" text,
    "Postindex" text,
    "City" text,
    "Address" text
);
-- Id 0 is the "no bank" row a new Account points at (BankInfoID 0); GetBanks leaves it out.
INSERT INTO public."Banks" ("Id", "Name", "BankID", "IntermediaryBankId") VALUES (0, '', '', 0);

CREATE TABLE public."Accounts" (
    "Id" serial PRIMARY KEY,
    "CompanyID" integer NOT NULL DEFAULT 0,
    "Name" text,
    "AccountDisplayIndex" integer NOT NULL DEFAULT 0,
    "IBAN" text,
    "AccountNr" text,
    "CorAccountNr" text,
    "BankInfoID" integer NOT NULL DEFAULT 0,
    "CurrencyID" integer NOT NULL DEFAULT 0
);
