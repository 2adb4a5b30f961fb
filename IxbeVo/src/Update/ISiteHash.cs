/*
 * Pairs a site name with its locally stored hash string.
 */
namespace IxbeVo.Update
{
    public interface ISiteHash
    {
        string Name { get; set; }

        string LocalHash { get; set; }

    }
}
