/*
 * Two parallel contracts over the same six version fields: IVersion is read-only and is what the
 * formatting extensions consume, while IModifyableVersion adds setters and a Commit step for code
 * that writes them.
 */
namespace VALTERO.Versioning
{
    public interface IModifyableVersion
    {
        uint MajorVersion { get; set; }
        uint MinorVersion { get; set; }
        uint PatchVersion { get; set; }
        uint BuildVersion { get; set; }
        long BuildDateUTC { get; set; }
        string BuildMachine { get; set; }

        void Commit();
    }

    public interface IVersion
    {
        uint MajorVersion { get; }
        uint MinorVersion { get; }
        uint PatchVersion { get; }
        uint BuildVersion { get; }
        long BuildDateUTC { get; }
        string BuildMachine { get; }
    }
}
