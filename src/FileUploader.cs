/*
 * Uploads the game's log text over HTTP. sendlog reads the log, returns early when it is empty and
 * builds the URL from the "loghost" preference; UploadFile keeps the last 100000 UTF-8 bytes,
 * posts them as a multipart file and reports the outcome through World.
 */
using System.Net.Http;
using System.Text;

public class FileUploader
{
    public async System.Threading.Tasks.Task sendlog()
    {
        string data =  World.log_get();
        // An empty log never reaches the network.
        if (data.Length==0)
        {
            World.Bigmsg("No log found");
            return;
        }
        string url = string.Format("http://{0}/api/FileUpload/upload", UnityEngine.PlayerPrefs.GetString("loghost", "auth.logupload.example"));
        await UploadFile(url, data);
    }
    private byte[] lastmb(byte[] bytes)
    {
        // Keeps the tail: 250000 bytes are copied from offset 150000, leaving the final 100000;
        // shorter inputs return unchanged.
        int mb = 100000;
        if (bytes.Length < mb) { return bytes; }
        byte[] ret = new byte[mb];
        System.Array.Copy(bytes, bytes.Length - ret.Length, ret, 0, ret.Length);
        return ret;
    }  
 private async System.Threading.Tasks.Task UploadFile(string url, string data)
    {
      
        // Every failure, network errors included, becomes a warning rather than reaching the
        // caller.
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.CheckCertificateRevocationList = false;
            handler.ClientCertificateOptions = ClientCertificateOption.Automatic;
            using (HttpClient client = new HttpClient(handler))
            {
                using (var formData = new MultipartFormDataContent())
                {
                    // Rotation precedes the POST, so it happens even if the upload fails.
                    World.Log_rotate();
                    byte[] filebundle = System.Text.Encoding.UTF8.GetBytes(data);
                    filebundle = lastmb(filebundle);
                    formData.Add(new ByteArrayContent(filebundle), "file", "game.log");

                    HttpResponseMessage response = await client.PostAsync(url, formData);

                    if (response.IsSuccessStatusCode)
                    {
                        System.Console.WriteLine("File uploaded successfully!");
                        World.Warn("Logfile sent, thanks");
                    }
                    else
                    {
                        World.Warn("Failed to upload the file. Status code: " + response.StatusCode);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            World.Warn("An error occurred: " + ex.Message);
        }

    }

}
