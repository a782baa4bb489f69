namespace Pos.Shared
{
    /// <summary>An image of the table images and the MD5 of its bytes.</summary>
    public class ImageIdMd5
    {
        public int Id { get; set; }
        public string Md5 { get; set; }
    }
}
