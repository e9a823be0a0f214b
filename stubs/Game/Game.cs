// Stand-in for the game (assembly Assembly-CSharp): plain versions of the objects that SteadyHand
// patches or reads, each with one visible effect. The patched methods are kept from being inlined,
// so a patch reaches every caller as it does in the game.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PhysGrabObject : MonoBehaviour
{
    public bool grabbedLocal;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public float lookSpeed = 1f;

    // What the camera is pulled into, or null for the normal first-person view.
    public Component cameraTarget;

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OverrideLookSpeed(float speed)
    {
        lookSpeed = speed;
    }
}

public class CrystalBallValuable : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateActive()
    {
        PlayerController.instance.cameraTarget = this;
    }
}

public class ValuableWizardTimeGlass : MonoBehaviour
{
    public bool slowMotion;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateActive()
    {
        slowMotion = true;
        PlayerController.instance.OverrideLookSpeed(0.1f);
    }
}

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager instance;

    public Locale ActiveLocale { get; set; }

    private void Awake()
    {
        instance = this;
    }
}

public class Locale
{
    public Locale(string code)
    {
        LocaleReference = new LocaleReference { Identifier = new LocaleIdentifier { Code = code } };
    }

    public LocaleReference LocaleReference { get; }
}

public class LocaleReference
{
    public LocaleIdentifier Identifier { get; set; }
}

public class LocaleIdentifier
{
    public string Code { get; set; }
}
