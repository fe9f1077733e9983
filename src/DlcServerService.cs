/*
 * Hosts a DlcServer inside a Windows service and routes the server's information, warning and
 * error callbacks into an event log. The constructor registers the event source before anything is
 * logged. OnStart creates the server, wires the three handlers and starts it with the service
 * arguments, and OnStop stops it and releases the reference. Each handler appends a formatted
 * exception dump, including nested inner exceptions, and writes it with a fixed event ID per
 * severity.
 */
using System;
 using System.Diagnostics;
 using System.ComponentModel;
 using System.ServiceProcess;
 
 
 namespace DlcServerService
 {
     public class DlcServerService : ServiceBase
     {
         private const string NL = "\r\n";
 
         private System.ComponentModel.IContainer components = null;
         /// <summary>
         /// Non-null only between OnStart and OnStop; OnStop calls Stop on it directly.
         /// </summary>
         private DlcServer.DlcServer _dlcServer = null;
         private EventLog _eventLog = new EventLog();
 
         public DlcServerService()
         {
             InitializeComponent();
             initEventLog("DLC Server", "Contoso Log");
         }
 
         protected override void OnStart(string[] args)
         {
             _dlcServer = new DlcServer.DlcServer();
             // Handlers are assigned before Start, so any message raised during Start already has
             // somewhere to go.
             _dlcServer.OnInformation = this.HandleInformation;
             _dlcServer.OnWarning = this.HandleWarning;
             _dlcServer.OnError = this.HandleError;
             _dlcServer.Start(args);
             _eventLog.WriteEntry("DLC Server Service started.", EventLogEntryType.Information, 1);
         }
 
         protected override void OnStop()
         {
             _dlcServer.Stop();
             _dlcServer = null;
             _eventLog.WriteEntry("DLC Server Service stopped.", EventLogEntryType.Information, 2);
         }
 
         private void initEventLog(string source, string log)
         {
             // CreateEventSource throws if the source already exists, so it is only called when
             // the source is missing.
             if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, log);
             _eventLog.Source = source;
             _eventLog.Log = log;
         }
 
         /// <summary>
         /// Event IDs 3, 4 and 5 mark server information, warnings and errors, apart from 1 and 2,
         /// which mark service start and stop.
         /// </summary>
         private void HandleInformation(string message, Exception exception)
         {
             _eventLog.WriteEntry(message + makeExceptionText(exception), EventLogEntryType.Information, 3);
         }
 
         private void HandleWarning(string message, Exception exception)
         {
             _eventLog.WriteEntry(message + makeExceptionText(exception), EventLogEntryType.Warning, 4);
         }
 
         private void HandleError(string message, Exception exception)
         {
             _eventLog.WriteEntry(message + makeExceptionText(exception), EventLogEntryType.Error, 5);
         }
 
         private static string makeExceptionText(Exception exception)
         {
             // A null exception adds nothing, so handlers can be passed null when there is only a
             // message.
             if (exception == null)
                 return "";
 
             string message = "\r\n\nMessage: " + exception.Message + NL;
             message += "Type: " + exception.GetType() + NL;
             message += "Source: " + exception.Source + NL;
             message += "Target Site: " + exception.TargetSite + NL;
             message += "Stack Trace: \r\n" + exception.StackTrace + NL;
             // The method recurses on each inner exception, so a chain of two exceptions yields
             // two detail blocks, the second under an "Inner Exception" heading.
             if (exception.InnerException != null)
             {
                 message += "\r\nInner Exception:\r\n";
                 message += makeExceptionText(exception.InnerException);
             }
 
             return message;
         }
 
         /// <summary> 
         /// Clean up any resources being used.
         /// </summary>
         protected override void Dispose(bool disposing)
         {
             if (disposing && (components != null))
             {
                 components.Dispose();
             }
             base.Dispose(disposing);
         }
 
         #region Component Designer generated code
         /// <summary> 
         /// Required method for Designer support - do not modify 
         /// the contents of this method with the code editor.
         /// </summary>
         private void InitializeComponent()
         {
             this.components = new System.ComponentModel.Container();
             this.ServiceName = "Contoso DLC Server";
         }
         #endregion
     }
 }
