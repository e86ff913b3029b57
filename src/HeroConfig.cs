/*
 * Asset holding one hero's UI icons, meshes, Russian and English name and description, weapon
 * group, movement tuning and health numbers. Every field is set in the inspector and exposed
 * through a property without a setter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HeroConfig", menuName = "Player/HeroConfig")]
public class HeroConfig : ScriptableObject
{
    [SerializeField] private Sprite _iconFullEnable;
    [SerializeField] private Sprite _iconFullDisable;
    [SerializeField] private Sprite _iconShort;

    [SerializeField] private Mesh _mainMesh;
    [SerializeField] private Mesh _armMesh;

    [SerializeField] private string _nameRu;
    [SerializeField] private string _nameEn;
    [TextArea]
    [SerializeField] private string _descriptionRu;
    [TextArea]
    [SerializeField] private string _descriptionEn;

    /// <summary>
    /// Points to a WeaponGroupConfig asset, which lists weapons with their sprites and position and
    /// rotation offsets.
    /// </summary>
    [SerializeField] private WeaponGroupConfig _weaponConfig;

    /// <summary>
    /// These initializers only seed newly created assets. Assets that already exist keep their
    /// serialized values.
    /// </summary>
    [SerializeField] private float _maxStableMoveSpeed = 10f;
    [SerializeField] private float _maxAirMoveSpeed = 10f;
    [SerializeField] private float _maxAccelerationSpeed = 10f;
    [SerializeField] private float _drag = 0.1f;
    [SerializeField] private bool _allowDoubleJump;
    [SerializeField] private float _jumpUpSpeed = 8f;
    [SerializeField] private float _armSwingSpeed = 2f;

    [SerializeField] private int _maxHealth = 100;
    [SerializeField] private int _maxHealthWithExtraHeal = 100;
    /// <summary>
    /// Stored as an int, so fractional heal rates per second cannot be configured.
    /// </summary>
    [SerializeField] private int _healPerSecond = 1;

    public string NameRu => _nameRu;
    public string NameEn => _nameEn;
    public string DescriptionRu => _descriptionRu;
    public string DescriptionEn => _descriptionEn;
    public WeaponGroupConfig WeaponConfig => _weaponConfig;
    public float MaxStableMoveSpeed => _maxStableMoveSpeed;
    public float MaxAirMoveSpeed => _maxAirMoveSpeed;
    public float MaxAccelerationSpeed => _maxAccelerationSpeed;
    public float Drag => _drag;
    public bool AllowDoubleJump => _allowDoubleJump;
    public float JumpUpSpeed => _jumpUpSpeed;
    public float ArmSwingSpeed => _armSwingSpeed;
    public Sprite IconFullEnable => _iconFullEnable;
    public Sprite IconFullDisable => _iconFullDisable;
    public Sprite IconShort => _iconShort;
    public Mesh MainMesh => _mainMesh;
    public Mesh ArmMesh => _armMesh;
    public int MaxHealth => _maxHealth;
    public int MaxHealthWithExtraHeal => _maxHealthWithExtraHeal;
    public int HealPerSecond => _healPerSecond;
}
