namespace Calleria
{
    /// <summary>The same class as CalleriaSoft.aboutCalleria, under the name the Calleria.* programs use.</summary>
    public class aboutCalleria : CalleriaSoft.aboutCalleria
    {
    }
}
