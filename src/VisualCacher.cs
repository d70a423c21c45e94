/*
 * Renders filled-in copies of one view into cells of a shared RenderTexture atlas. Cache gives
 * each id a cell once and queues a fill action. A coroutine started in Init drains the queue: it
 * fills the view, points the camera viewport at the cell, waits a frame, then renders.
 * TextureRectForId returns the normalized rect of an id's cell in texture. Destroy releases the
 * texture and stops the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisualCacheGameObject : MonoBehaviour
{
    public GameObject view;
    public Canvas canvas;
    public Camera camera;
}

public class VisualCacher
{
    /// <summary>
    /// One pending render: the action that fills the view and the atlas cell to draw it into.
    /// </summary>
    private struct ToCache
    {
        public Action<GameObject> fillFunc;
        public int texturePos;
    }

    /// <summary>
    /// Next unassigned cell; cells are handed out in order and none is given back, since ReleaseId
    /// does nothing.
    /// </summary>
    private int currentTextureFreePos;
    private int cacheTextureMaxPosition;

    /// <summary>
    /// Caller id to atlas cell index.
    /// </summary>
    private readonly Dictionary<int, int> texturePositions = new Dictionary<int, int>();
    private readonly List<ToCache> cacheQueue = new List<ToCache>();
    private GameObject view;
    private Camera cam;
    private Canvas canvas;

    private Vector2 viewSize;
    private int cacheRowLenght;

    private RenderTexture renderTexture;

    private Coroutine renderCoro;

    private GameObject renderCacheObj;

    private bool warmUp;

    public VisualCacher(GameObject viewPrefab, float unitToPixelProportion, int cacheSize, int rowLenght = 10)
    {
        renderCacheObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_new/RenderCache"), null, false);
        cam = renderCacheObj.GetComponentInChildren<Camera>();
        canvas = renderCacheObj.GetComponentInChildren<Canvas>();
        view = GameObject.Instantiate(viewPrefab, canvas.transform, false);

        Init(unitToPixelProportion, cacheSize, rowLenght);
    }

    /// <summary>
    /// Uses objects that already exist; renderCacheObj stays null, so Destroy leaves them in place.
    /// </summary>
    public VisualCacher(VisualCacheGameObject obj, float unitToPixelProportion, int cacheSize, int rowLenght = 10)
    {
        cam = obj.camera;
        canvas = obj.canvas;
        view = obj.view;
        
        Init(unitToPixelProportion, cacheSize, rowLenght);
    }
    
    private void Init(float unitToPixelProportion, int cacheSize, int rowLenght = 10)
    {
        cacheRowLenght = rowLenght;

        // Cache refuses new ids once the next free cell reaches this index, so cells 0 to
        // cacheSize-2 are handed out.
        cacheTextureMaxPosition = cacheSize - 1;

        var canvasSize = view.GetComponent<RectTransform>().sizeDelta;
        // Cell size in pixels, rounded up to whole pixels.
        canvasSize /= unitToPixelProportion;

        canvasSize.x = Mathf.Ceil(canvasSize.x);
        canvasSize.y = Mathf.Ceil(canvasSize.y);

        // Atlas width is up to one row of cells, and its height is enough rows for cacheSize;
        // cacheSize 25, row 10 and 100x50 cells give 1000x150.
        Vector2 textureToCacheSize = new Vector2(Math.Min(cacheSize, rowLenght) * canvasSize.x, Mathf.Ceil(cacheSize / (float)rowLenght) * canvasSize.y);

        // One cell as a fraction of the atlas, because Camera.rect is a normalized viewport; in
        // the example, 0.1 by 1/3.
        viewSize.x = canvasSize.x / textureToCacheSize.x;
        viewSize.y = canvasSize.y / textureToCacheSize.y;

        renderTexture = new RenderTexture((int)textureToCacheSize.x, (int)textureToCacheSize.y, 0, RenderTextureFormat.ARGB32);

        cam.rect = TextureRect(0);
        cam.targetTexture = renderTexture;

        renderCoro = CoroutineHelper.instance.StartCoroutine(RenderCoro());
    }

    IEnumerator RenderCoro()
    {
        while (true)
        {
            while (cacheQueue.Count > 0)
            {
                var cacheItem = Utils.Take(cacheQueue, 0);
                cacheItem.fillFunc(view);
                cam.rect = TextureRect(cacheItem.texturePos);
                // Waits one frame between filling and rendering, so the filled view is updated
                // before cam.Render draws it into the cell.
                yield return null;
                cam.Render();
            }
            yield return null;
        }
    }

    public Texture texture { get { return renderTexture; } }

    public Rect TextureRectForId(int cacheId)
    {
        int texturePos;
        // An id that found no free slot has no region, so it shows none.
        if (!texturePositions.TryGetValue(cacheId, out texturePos))
            return new Rect(0, 0, 0, 0);

        return TextureRect(texturePos);
    }

    public Rect TextureRect(int texturePos)
    {
        // Row-major layout from the bottom-left viewport corner; position 13 with rows of 10 is
        // column 3, row 1, so x 0.3 and y 1/3 in the example.
        return new Rect(
            (texturePos % cacheRowLenght) * viewSize.x,
            (texturePos / cacheRowLenght) * viewSize.y,
            viewSize.x, viewSize.y);
    }

    public void Cache(Action<GameObject> fill, int cacheId)
    {
        int texturePos = 0;

        // A known id reuses its cell, and the new render overwrites the old picture.
        if (!texturePositions.TryGetValue(cacheId, out texturePos))
        {
            if (currentTextureFreePos >= cacheTextureMaxPosition)
            {
                Debug.LogError("No free positions left in visual cache");
                return;
            }
            else
            {
                texturePos = currentTextureFreePos;
                currentTextureFreePos++;
                texturePositions[cacheId] = texturePos;
            }
        }

        cacheQueue.Add(new ToCache {fillFunc = fill, texturePos = texturePos});
        // Only the very first Cache call queues its item a second time, so it is rendered twice.
        if (!warmUp)
        {
            cacheQueue.Add(new ToCache { fillFunc = fill, texturePos = texturePos });
            warmUp = true;
        }
    }

    public void TestRender()
    {
        cam.Render();
    }

    /// <summary>
    /// Cells already assigned to ids stay reserved.
    /// </summary>
    public void ClearRenderQueue()
    {
        cacheQueue.Clear();
    }

    public void ReleaseId(int id)
    {
    }

    public void Destroy()
    {
        // Any exception is written to the console and rethrown.
        try
        {
            UnityEngine.Debug.Log("Visual cache texture destroyed");
            if (renderCacheObj != null)
            {
                GameObject.Destroy(renderCacheObj);
                renderCacheObj = null;
            }
            renderTexture.Release();
            renderTexture = null;
            if (renderCoro != null && CoroutineHelper.instance != null)
            {
                CoroutineHelper.instance.StopCoroutine(renderCoro);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }
}
