/*
 * Shows a UIView with a fill Image used as a progress bar. SetProgress sets an absolute fill and
 * marks loading, AddProgress adds to the current fill, and Hide clears the flag and hides the
 * view. Each call does nothing until Awake has set Instance.
 */
using Doozy.Engine.UI;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;

public class LevelLoadingScreen : MonoBehaviour
{
    public static LevelLoadingScreen Instance;
    public UIView _View;
    public Image _Image;

    private AsyncOperationHandle handler;

    public bool isLoading;

    float progress;
    void Awake()
    {
        Instance = this;
    }

    public static void SetProgress(float p)
    {
        if (Instance == null)
        {
            return;
        }
        Instance.isLoading = true;
        
        Instance._View.Show(true);
        
        // The value is clamped to 0..1; for example, 1.3 becomes 1 and -0.2 becomes 0.
        if (p <= 0)
        {
            p = 0;
        }

        if (p >= 1)
        {
            p = 1;
        }
        
        Instance._Image.fillAmount = p;
    }

    public static void AddProgress(float p)
    {
        if (Instance == null)
        {
            return;
        }

        Instance._View.Show(true);
        // This method does not set isLoading; for example, a fill of 0.8 plus 0.3 clamps to 1.
        var v = Instance._Image.fillAmount + p;
        if (v <= 0)
        {
            v = 0;
        }

        if (v >= 1)
        {
            v = 1;
        }

        Instance._Image.fillAmount = v;
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.isLoading = false;
        Instance._View.Hide(true);
    }
}
