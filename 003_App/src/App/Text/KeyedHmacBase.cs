// Base of the client library's HMACs (HmacVariantA/B/C): the engine's KeyedHash, a keyed hash over one of the BCL's HMACs.
global using KeyedHmacBase = PowerShellServer.core.KeyedHash;
