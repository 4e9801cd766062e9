// Stands in for Heathen's SelectiveGlow, the camera effect that makes glow materials shine. Nothing is
// drawn here: it holds the settings the quality code gives it.
using UnityEngine;

public class SelectiveGlow : MonoBehaviour
{
    public bool UseFastBlur;
    public int SampleDivision;
    public int iterations;
    public float blurSpread;
    public float Intensity;
    public Shader compositeShader;
    public Shader renderGlowShader;
    public Shader blurShader;
    public Shader fastBlurShader;
}
