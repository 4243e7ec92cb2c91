namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Статьи, которые не отображать
    /// </summary>
    public class NotShownArticles : BaseInfo
    {
    }
}
