-- TorvoFen database: the shared BScc tables and the tables of vestiging 02, with the system-table
-- counters and the vestiging's settings row. Load it once into an empty database.

create table BSccSpecialisme (
  SpecialismeCode varchar(4) not null primary key,
  SpecialismeOmschrijving varchar(100) null,
  SpecialismeZorgVraagVerplicht int not null default 0
);

create table BSccZorgactiviteiten (
  Zorgactiviteit_Code varchar(6) not null,
  ZPK_Code int null,
  IngangsDatum date not null,
  EindDatum date null,
  primary key (Zorgactiviteit_Code, IngangsDatum)
);

create table BSccZiektekostenVerzekeraars (
  ZKVNummer int not null primary key,
  ZKVUzovi varchar(4) null,
  ZKVRoepnaam varchar(100) null
);

create table BSccVestigingen (
  VestigingNummer int not null primary key,
  GrouperURL varchar(255) null,
  GrouperNaam varchar(100) null,
  GrouperAGB varchar(20) null,
  GrouperCert varchar(50) null,
  GrouperURA varchar(20) null
);

create table BS02Systeem (
  SysteemNaam varchar(64) not null primary key,
  SysteemWaarde int not null default 0
);

create table BS02Patient (
  PatientNummer int not null primary key,
  PatientAchternaam varchar(100) null,
  PatientSofi varchar(20) null,
  PatientGeboorteDatum date null,
  PatientGeslacht varchar(2) null,
  PatZKVDatumControle date null,
  TestPatient tinyint(1) not null default 0
);

create table BS02PatientAdres (
  PAdrNummer int not null auto_increment primary key,
  PatientNummer int not null,
  PAdrPostcode varchar(10) null,
  PAdrHuisNummer varchar(10) null,
  PAdrDatumEinde date null
);

create table BS02PatientZKV (
  PatZKVNummer int not null auto_increment primary key,
  PatientNummer int not null,
  ZKVNummer int not null,
  PatZKVPolisNummer varchar(30) null,
  PatZKVDatumVanaf date not null,
  PatZKVDatumEinde date null
);

create table BS02Zorgtrajecten (
  ZorgtrajectNummer int not null primary key,
  PatientNummer int not null,
  SpecialismeCode varchar(4) null,
  HoofdDiagnoseCode varchar(10) null,
  ZorgtrajectZorgvraagCode varchar(10) null,
  ZorgTrajectStartDatum date not null,
  ZorgTrajectEindDatum date null,
  ZorgSubTrajectStartDatum date null,
  ZorgtrajectActief tinyint(1) not null default 1,
  ArtsNummer int not null default 0
);

create table BS02ZorgActiviteiten (
  ZorgActiviteitNummer int not null primary key,
  ZorgActiviteitNummerNZA varchar(6) null,
  ZorgActiviteitOmschrijving varchar(100) null
);

create table BS02Behandelingen (
  BehandelingNummer int not null primary key,
  PatientNummer int not null,
  ZorgTraject int not null,
  BehandelingDatum date not null,
  ZorgActiviteitNummer int null,
  ZorgActiviteitCode varchar(6) null,
  NegeerZorgactiviteit tinyint(1) not null default 0,
  GrouperSubTraject int null
);

create table BS02ZorgSubTrajecten (
  ZorgSubTrajectNummer int not null primary key,
  ZorgTrajectNummer int not null,
  PatientNummer int not null,
  SpecialismeCode varchar(4) null,
  ZorgSubTrajectStartDatum date not null,
  ZorgSubTrajectEindDatum date null,
  ZorgSubTrajectEindDatumPrognose date null,
  ZorgSubTrajectAfsluitReden int null,
  ZorgSubTrajectZorgType int null,
  ZorgSubTrajectDiagnoseCode varchar(10) null,
  ZorgSubTrajectZorgvraagCode varchar(10) null,
  ZorgSubTrajectZKV int not null default 0,
  ZorgSubTrajectUzovi varchar(4) null,
  ZorgSubTrajectZKVPolisNummer varchar(30) null,
  InvoiceToPatient tinyint(1) not null default 0,
  ZorgSubTrajectFactuurDatum date null,
  ZorgSubTrajectFactuurNummer int null,
  ZorgSubTrajectGrouperDeclaratieCode varchar(20) null,
  ZorgSubTrajectZorgproductCode varchar(20) null,
  ZorgSubTrajectHashZAZV varchar(64) null,
  ZorgSubTrajectHashZPZV varchar(64) null,
  ZorgSubTrajectZPZVVersie varchar(20) null,
  ZorgSubTrajectHashDIS varchar(64) null,
  ZorgSubTrajectHashDISVersie varchar(20) null,
  ZorgSubTrajectHerrekenHashCode tinyint(1) not null default 0,
  ZorgSubTrajectHonorarium int not null default 0,
  ZorgSubTrajectKosten int not null default 0,
  ZorgSubTrajectIntegraal int not null default 0,
  ZorgSubTrajectTeBetalen int not null default 0,
  ZorgSubTrajectDeclaratieDataSet varchar(20) null,
  ZorgSubTrajectAanspraakZVW tinyint(1) not null default 0,
  ZorgSubTrajectError varchar(1000) null,
  SoftwareName varchar(100) null,
  GrouperCertificaat varchar(100) null,
  GrouperNummer varchar(50) null,
  GrouperTabelsetVersie varchar(50) null,
  LaatsteWijziging datetime null,
  ZSTGeenZA tinyint(1) not null default 0,
  IgnoreCryoCoagulatie int not null default 0,
  Obsolete tinyint(1) not null default 0,
  SubTraject int null
);

create table BS02GrouperRequests (
  RequestNumber int not null primary key,
  Request mediumtext null,
  Response mediumtext null,
  Gebruiker varchar(50) null,
  Datum datetime null,
  ZorgTrajectNummer int null,
  ZorgSubTrajectNummer int null,
  PatientNummer int null,
  Productie tinyint(1) not null default 0,
  SoapAction varchar(50) null
);

create table BS02ZKVContract (
  ZKVContractNummer int not null auto_increment primary key,
  ZKVNummer int not null,
  ZKVContractGroepNummer int not null,
  DatumVanaf date not null,
  DatumEinde date not null,
  InvoiceToPatient tinyint(1) not null default 0
);

create table BS02ZKVContractGroepen (
  ZKVContractGroepNummer int not null primary key,
  ZKVContractGroepNaam varchar(100) null,
  GebruikPassantentarief int not null default 0,
  Passantentarief tinyint(1) not null default 0,
  DatumVan date null,
  DatumTot date null
);

create table BS02ZKVContractGroepPrijsAfspraak (
  PrijsAfspraakNummer int not null auto_increment primary key,
  ZKVContractGroepNummer int not null,
  DeclaratieCode varchar(20) not null,
  BedragHonorarium int not null default 0,
  BedragKosten int not null default 0,
  BedragIntegraal int not null default 0,
  BedragIncasso int not null default 0
);

create table BS02ZorgSubTrajectenOHW (
  ZorgSubTrajectOHWNummer int not null primary key,
  ZorgSubTrajectNummer int not null,
  OHWPeilDatum date null,
  OHWBerekenDatum datetime null,
  OHWDeclaratieCodeGrouper varchar(20) null,
  OHWZorgproductGrouper varchar(20) null,
  OHWHonorarium int not null default 0,
  OHWKosten int not null default 0,
  OHWPatientNummer int null,
  OHWZorgSubTrajectZKV int null,
  OHWZorgSubTrajectZKVNaam varchar(100) null,
  OHWFactuurDatum date null,
  OHWZKVContractGroep int null,
  ZorgSubTrajectStartDatum date null,
  ZorgSubTrajectEindDatum date null,
  ZorgSubTrajectOHWDefaultPrijs tinyint(1) not null default 0,
  OHWZorgSubTrajectArts int null
);

create table BS02LogZSTGeenZA (
  LogZSTGeenZANummer int not null primary key,
  LogZSTGeenZANieuweStatus tinyint(1) not null,
  LogZSTGeenZADatum datetime null,
  LogZSTGeenZAGebruiker varchar(50) null,
  LogZSTGeenZAComputer varchar(100) null,
  LogZSTGeenZAZST int not null
);

create table BS02ZorgSubTrajectenFoutmeldingen (
  FoutmeldingNummer int not null primary key,
  Foutmelding varchar(1000) null,
  ZorgTrajectNummer int null,
  ZorgSubTrajectNummer int null,
  RunNummer int null
);

create table BS02ConversieZorgactiviteiten (
  ConversieNummer int not null auto_increment primary key,
  SubTraject int not null,
  GrouperDeclaratieCode varchar(20) null,
  GrouperError varchar(1000) null
);

insert into BSccSpecialisme (SpecialismeCode, SpecialismeOmschrijving, SpecialismeZorgVraagVerplicht) values
  ('0304', 'Plastische chirurgie', 0),
  ('0310', 'Dermatologie', 0);

insert into BSccVestigingen (VestigingNummer, GrouperURL, GrouperNaam, GrouperAGB, GrouperCert, GrouperURA) values
  (2, 'http://127.0.0.1:8089/', 'Kliniek vestiging 02', '00000000', '000000000', '00000000');

insert into BS02Systeem (SysteemNaam, SysteemWaarde) values
  ('GrouperRequestNumber', 0), ('LogZSTGeenZANummer', 0), ('RunNummer', 0), ('ZorgSubTrajectNummer', 0),
  ('ZorgSubTrajectOHWNummer', 0), ('ZorgSubTrajectenFoutmeldingNummer', 0);
