 /*
  * Entry point that hands a single DlcServerService instance to the service control manager
  * through ServiceBase.Run.
  */
 using System.ServiceProcess;
 
 namespace DlcServerService
 {
     static class Program
     {
         static void Main()
         {
             ServiceBase[] ServicesToRun = new ServiceBase[] 
             { 
                 new DlcServerService() 
             };
             ServiceBase.Run(ServicesToRun);
         }
     }
 }
