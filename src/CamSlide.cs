using System.Collections;
using UnityEngine;

/// <summary>
/// Slides its camera from where it stands to a point near the target over slideTime seconds.
/// </summary>
public class CamSlide : MonoBehaviour
{
    public static CamSlide Instance;
    public Vector3 offset = new Vector3(0, 2, -4);
    public float slideTime = 1;

    void Awake()
    {
        Instance = this;
    }

    public void StartSlide(Transform target)
    {
        StartCoroutine(Slide(target));
    }

    private IEnumerator Slide(Transform target)
    {
        Vector3 from = transform.position;
        for (float t = 0; t < slideTime; t += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(from, target.position + offset, t / slideTime);
            yield return null;
        }
        transform.position = target.position + offset;
    }
}
