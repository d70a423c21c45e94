using UnityEngine;
using LorbeRen;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class FX_VHS_Rewind : AbstractPrefabSingleton<FX_VHS_Rewind>
{
    #region FIELDS

    // Экземпляр класса
    private static FX_VHS_Rewind instance ;

    // Ссылка на воспроизводитель звука
    public SoundPlayer _soundPlayer ;

    // Ссылка на GameObject, в котором отображается шейдер
    public GameObject _shaderObject ;

    // Ссылка на спрайт, на который загружается шейдер
    private SpriteRenderer _sprite ;
    
    // Камера
    private static Camera _camera ;

    // True only if supported by GPU
    private bool _isShaderSupported;


    #endregion // FIELDS


    #region PUBLIC_METHODS


    private static void StaticConfig()
    {
        _staticConfig_prefabPath = "Assets/Resources/Prefabs/UI_new/UI_FX/FX_VHS_Rewind/FX_VHS_Rewind.prefab";
        _staticConfig_logClassName = "FX_VHS_Rewind";
        _staticConfig_dontDestroyOnLoad = false;
    }

    protected override void InstanceConfig()
    {
        StaticConfig();
    }

    //////////////////////
    // Инициализация
    //////////////////////
    static bool Initialize (Camera camera = null)
    {
        if (AbstractPrefabSingleton<FX_VHS_Rewind>._instance != null)
        {
            return AbstractPrefabSingleton<FX_VHS_Rewind>.isAvailable;
        }

        _camera = camera;
        StaticConfig();
        return CreateSingleton();
    }


    //////////////////////
    // Show, Hide
    //////////////////////
    public static void Show(Camera viewCamera = null)
    {
        if (!Initialize(viewCamera)) return;

        instance.ShowSprite();

        instance.gameObject.SetActive(true);

        SoundManager.StopAllSounds(SoundGroups.Effects_NonManaged | SoundGroups.Effects_Remote);
        SoundManager.MuteAllSounds(SoundGroups.Effects_Managed, true);
        instance._soundPlayer.Play();
    }

    public static void Hide()
    {
        if (instance != null)
        {
            instance.gameObject.SetActive(false);
            SoundManager.MuteAllSounds(SoundGroups.Effects_Managed, false);
        }
    }
    

    #endregion // PUBLIC_METHODS


    #region PRIVATE_METHODS

    protected override bool OnInstanceInit ()
    {
        if (!_shaderObject)
        {
            DisableInstance();
            return false;
        }
        
        // Инициализация ссылки на спрайт
        _sprite = _shaderObject.GetComponent<SpriteRenderer>();
        if (_sprite == null)
        {
            DisableInstance();
            return false;
        }

        // Проверка на доступность шейдера для GPU
        if (_sprite.sharedMaterial &&
            _sprite.sharedMaterial.shader)
        {
            _isShaderSupported = _sprite.sharedMaterial.shader.isSupported;
        }
        else
        {
            DisableInstance();
            return false;
        }

        // Инициализация ссылки на воспроизводитель звука
        if (_soundPlayer)
        {
            // Не проигрывать звук при включении
            _soundPlayer.PlayOnEnable = false;
            // Остановить звук при выключении
            _soundPlayer.StopOnDisable = true;
        }

        instance = (FX_VHS_Rewind)_instance;
        
        return true;
    }

    // Отображение шейдера
    private bool ShowSprite()
    {
        if (_isShaderSupported == false)
        {
            _shaderObject.SetActive(false);
            return false;
        }

        if (_camera == null) _camera = Camera.main;
        if (_camera == null)
        {
            _shaderObject.SetActive(false);
	        return false;
        }

        _shaderObject.SetActive(true);

        var rect = _camera.pixelRect;
        var minCoord = _camera.ScreenToWorldPoint(rect.min);
        var maxCoord = _camera.ScreenToWorldPoint(rect.max);

        var targetRect = Rect.MinMaxRect(minCoord.x, minCoord.y, maxCoord.x, maxCoord.y);

        var spriteBounds = _sprite.bounds;
        var scale = new Vector2(targetRect.size.x/spriteBounds.size.x, targetRect.size.y/spriteBounds.size.y);

        var localScale = transform.localScale;

        localScale.x = localScale.x*scale.x;
        localScale.y = localScale.y*scale.y;

        transform.localScale = localScale;

        var localOffset = (Vector3)targetRect.center - spriteBounds.center;
        localOffset.z = 0f;
        transform.position += localOffset;

        return true;
    }

    #endregion // PRIVATE_METHODS
}
