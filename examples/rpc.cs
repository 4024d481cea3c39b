/*
 * Connects an EllanoRPCBase client, reads record C100 from CUSTOMERS, prints position 1 of the
 * raised record, then disconnects.
 */
using Ellano.Core.Engine;
using ZALLAFEN.UV.Engine;

var rpc = new EllanoRPCBase("127.0.0.1", "demouser", "PASSWORD_PLACEHOLDER", "DEMO", "SY.START");
var record = DynamicArrayExtract.raise(rpc.ReadRecord("CUSTOMERS", "C100", 0));
System.Console.WriteLine(DynamicArrayExtract.getValueFromArray(record, new[] { 1 }));
rpc.Disconnect();
