namespace Client.Core.ServiceAccessLayer;

/// <summary>
/// Specifies the different directory on a mobile filesystem the application utilizes
/// </summary>
public enum GfDirectory
{
    /// <summary>
    /// Specify the application's file folder. 
    /// This folder is periodically cleaned up to manage the space the application is consuming on a device
    /// </summary>
    Files,
    
    /// <summary>
    /// Specifying the databse folder. 
    /// It is recomended that all databse activity takes place within this folder
    /// </summary>
    Database,
    
    /// <summary>
    /// Specifying the application's temp dirctory. 
    /// Certain objects such as PDFs an zip files leave the application are ideally kept within this directory
    /// </summary>
    Temp,
    
    /// <summary>
    /// Specifying the application's old databse folder. 
    /// There is not good reason to save files here and is strictly reserved for for providing legacy application versions access to new files
    /// </summary>
    OldDatabase
}
