namespace IS.Controls
{
    /// <summary>
    /// A shape that carries a user-defined faceplate.
    /// </summary>
    public interface ICustomFacePlate
    {
        FacePlate_Custom CustomFacePlate { get; set; }
    }
}
