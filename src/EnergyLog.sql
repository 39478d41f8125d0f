-- Schema of the energy log database (EnergyLog.mdb) and the country factors it starts with.
-- CountryCostMap: UnitCost per kWh in the local currency; Co2Emissions kg CO2 per kWh of the grid;
-- CarEmissions kg CO2 per mile of a medium car; TreesAbsorbtion kg CO2 a tree takes up in a year;
-- BulbUsage W of a CFL bulb. Sources: EIA average residential price 2024 and EPA greenhouse gas
-- equivalencies (US); Ofgem price cap Oct 2024 and DESNZ conversion factors 2024 (GB);
-- BDEW price analysis 2024 and Umweltbundesamt 2023 (DE); CRE tarif bleu 2024 and ADEME Base Carbone (FR);
-- 21.77 kg a tree a year (European Environment Agency); 13 W CFL for a 60 W bulb.
CREATE TABLE CurrentEnergyUsage (
    StartTime DATETIME PRIMARY KEY,
    EndTime DATETIME,
    PercentLoad INTEGER,
    Load DOUBLE,
    Duration DOUBLE,
    EnergyConsumed DOUBLE
);

CREATE TABLE EnergyUsageLog (
    LOGDate DATETIME PRIMARY KEY,
    EnergyConsumed DOUBLE,
    Cost DOUBLE,
    EnergyCost DOUBLE,
    SubmittedToDALDARA VARCHAR(5)
);

CREATE TABLE CountryCostMap (
    Country VARCHAR(2) PRIMARY KEY,
    UnitCost DOUBLE,
    Co2Emissions DOUBLE,
    CarEmissions DOUBLE,
    TreesAbsorbtion DOUBLE,
    BulbUsage DOUBLE,
    SyncDate DATETIME,
    CurrencySymbol VARCHAR(5),
    Estimated INTEGER,
    DisplayOnLeft INTEGER
);

INSERT INTO CountryCostMap VALUES ('US', 0.165, 0.394, 0.393, 21.77, 13, NULL, '$', 0, 1);
INSERT INTO CountryCostMap VALUES ('GB', 0.245, 0.207, 0.44, 21.77, 13, NULL, '£', 0, 1);
INSERT INTO CountryCostMap VALUES ('DE', 0.40, 0.38, 0.39, 21.77, 13, NULL, '€', 0, 0);
INSERT INTO CountryCostMap VALUES ('FR', 0.25, 0.052, 0.39, 21.77, 13, NULL, '€', 0, 0);
