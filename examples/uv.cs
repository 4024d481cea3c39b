/*
 * Opens CUSTOMERS on the stubs/data folder, reads C100, prints its EXTRACT(2,2) value, and
 * disconnects.
 */
using ZALLAFEN.UV.Engine;

var connect = new UniObjectsConnect("stubs/data", "DEMOUSER", "PASSWORD_PLACEHOLDER", "DEMO", 0);
connect.openFile1("CUSTOMERS", false);
connect.readRecord1("C100");
print(new DynamicArrayExtract().parseArrayForValue("EXTRACT(2,2)", connect.uvRecord.ToString()));
connect.disconnect();
