/*
 * Loads configuration tables from Addressables into MetaFactory. A single instance survives scene
 * loads, and later copies destroy themselves. LoadAllCsv runs only when driven as a coroutine; it
 * unpacks a password-protected zip held in one TextAsset and hands each entry to
 * MetaFactory.LoadStream, keyed by file name. LoadCsvByName and LoadExcel each load one table per
 * address and count it in totalCsvAmount.
 */
using Hope.Common;
using Hope.Common.Meta;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class CSVManager : MonoBehaviour
{

    public static CSVManager Instance;
    static int totalCsvAmount, finishedAmount;
    static bool loaded;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    void Start()
    {
        
    }

    public IEnumerator LoadAllCsv()
    {
        var realName = "http://config.game.example/1角色.xls";
        Debug.LogFormat("开始下载" + realName);
        var handler = Addressables.LoadAssetAsync<TextAsset>("Address/config.bytes");

        yield return handler;


        var zipInput = new ZipInputStream(new MemoryStream(handler.Result.bytes));



        // The archive is opened with GameManager.ConfigKey, and entries are read in order until
        // GetNextEntry returns null.
        zipInput.Password = GameManager.ConfigKey;
        ZipEntry theEntry;

        while ((theEntry = zipInput.GetNextEntry()) != null)
        {
            // The search is ordinal, so any entry whose name contains the lowercase text meta
            // anywhere is skipped.
            if (theEntry.Name.IndexOf("meta", System.StringComparison.Ordinal) != -1)
            {
                continue;
            }

            // The key is the entry name with every .bytes removed, e.g. Role.bytes becomes Role.
            var key = theEntry.Name.Replace(".bytes", "");
            var ms = new MemoryStream();
            byte[] buffer = new byte[2048];

            while (true)
            {

                // Copies the current entry in 2048-byte chunks; Read returns 0 at the end of the
                // entry.
                var len = zipInput.Read(buffer, 0, buffer.Length);
                if (len <= 0)
                    break;
                ms.Write(buffer, 0, len);

            }

            MetaFactory.LoadStream(key, ms, str =>
            {
                Debug.LogFormat(str);
            });
        }
        Debug.LogFormat("csv load success");
    }
    
    /// <summary>
    /// Builds the address as Address/Csv/&lt;name&gt;.xls.csv and passes the asset's text to act
    /// together with a logging callback.
    /// </summary>
    IEnumerator LoadCsvByName(string address, System.Action<string, System.Action<string>> act)
    {
        totalCsvAmount++;
        var handler = Addressables.LoadAssetAsync<TextAsset>("Address/Csv/" + address + ".xls.csv");

        yield return handler;

        act(handler.Result.ToString(), str =>
        {
            Debug.LogFormat(str);
        });
    }
    IEnumerator LoadExcel(string address)
    {
        totalCsvAmount++;
        var handler = Addressables.LoadAssetAsync<TextAsset>("Address/excel/" + address + ".bytes");

        yield return handler;

        // The stream is disposed once LoadStream returns.
        using (var ms = new MemoryStream(handler.Result.bytes))
        {
            MetaFactory.LoadStream(address, ms, str =>
            {
                Debug.LogFormat(str);
            });
        }
    }

}
