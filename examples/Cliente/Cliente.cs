using System;
using KNmFocomBD;

namespace Cliente
{
    /// <summary>
    /// Hace la parte del programa Delphi: crea KNmFocomBD.KNmFocom y lo usa.
    /// Argumentos: servidor (host:puerto), usuario, clave, empresa y una sentencia SQL.
    /// </summary>
    class Cliente
    {
        static int Main(string[] args)
        {
            KNmFocom lFocom = new KNmFocom();
            object lDataOUT;
            string lTxtError;

            lFocom.Set_Appserver(args[0], "KNmFocomWCF");
            // A return of 1 means failure; the message is in lTxtError and the program exits with
            // 1.
            if (lFocom.ProgramLogin(new object[] { args[1], args[2] }, out lDataOUT, out lTxtError) == 1)
            {
                Console.WriteLine(lTxtError);
                return 1;
            }
            lFocom.AsignaEmpresa(new object[] { args[3] });
            Console.WriteLine(lFocom.BuscarFechaServidor());

            // On success each element of lDataOUT is one row as object[].
            if (lFocom.EjecutarSQL(new object[] { args[4] }, out lDataOUT, out lTxtError) == 1)
                Console.WriteLine(lTxtError);
            else
                foreach (object[] lFila in (object[])lDataOUT)
                    Console.WriteLine(string.Join("\t", lFila));

            lFocom.ActualizarSalidas("Cliente");
            lFocom.Dispose();
            return 0;
        }
    }
}
