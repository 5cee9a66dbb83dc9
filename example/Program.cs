// What a desktop client does: CreateObject("KBpPreveBD.KBpPreve"), Set_Appserver, ProgramLogin,
// then a couple of calls.
// dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KBpPreveBD;

KBpPreve servidor = new KBpPreve();
servidor.Set_Appserver(args[0], args[1]);
if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1)
{
    Console.WriteLine("Ingreso rechazado: " + error);
    return 1;
}
Console.WriteLine("Proveedores: " + string.Join(", ", (object[])servidor.AS_GetProviderNames()));
Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
servidor.Dispose();
return 0;
