/*
 * Appends each message as a line to general.log, reopening the file every call.
 */
using System.IO; 
using UnityEngine; 
 
public class Logger {
    public Logger() {
    }
    public static void Log(string message){ 
    // Create the streamWriter
    StreamWriter sw = File.AppendText("general.log");
 
    sw.WriteLine(message); 
 
    sw.Close();
    } 
}
