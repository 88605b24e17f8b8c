namespace TelvoZo.V4
{
    // Configuration blocks that are only deserialized; the app reads none of their fields.
    public class CurrentTime { }
    public class Payment { }
    public class Vpaid { }
    public class AdsBeat { }
    public class AdsBeatGlobal { }
    public class AdsTeletarget { }
    public class AdsMidrollsPattern { }
    public class AdsReplaceParam { }
}
