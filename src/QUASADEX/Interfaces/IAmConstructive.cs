namespace QUASADEX.Interfaces
{

/// <summary>
/// Gives an object its constructive command and an ID.
/// </summary>
public interface IAmConstructive
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // ConstructiveCommand:
    // --------------------
    // This property gets or sets the constructive command object.
    //
    //

    object ConstructiveCommand { get; set; }

    /////////////////////////////////////////////////////////////////////////////////////////////
    //
    // ID:
    // ---
    // Object ID. Guranteed to be unique
    //
    //

    long ID { get; }
}

}
