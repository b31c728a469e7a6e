/*
 * Plain data for a product page: display texts, image URLs, price and executable name, plus a list
 * of icon-and-description features. The string properties are null until assigned.
 */
using System.Collections.ObjectModel;

namespace DalnoMex.SoftwareEC.V3.WPF.Models
{
    public class SoftwareInfo
    {
        // 顶部背景图的URL
        public string BackgroundImg { get; set; }
        // 标题文本
        public string Title { get; set; }
        // 左上角Logo图标的URL
        public string TopLogoImg { get; set; }
        // 左下角Logo图标的URL
        public string BottomLogoImg { get; set; }
        // 左下角的文本
        public string BottomDescription { get; set; }
        // 主标题文本
        public string Mainheading { get; set; }
        // 副标题文本
        public string Subheading { get; set; }
        // 第一个框体内容
        public string FirstContent { get; set; }
        // 功能按钮文本
        public string BtnContent { get; set; }
        // “立即购买”框体标题
        public string BuyTitle { get; set; }
        // “立即购买”框体第一个具体内容
        public string BuyContent1 { get; set; }
        // “立即购买”框体第二个具体内容
        public string BuyContent2 { get; set; }
        // 软件价格
        public string PaymentPrice { get; set; }
        // 商品名
        public string ProductName { get; set; }
        // 商品图标
        public string Icon { get; set; }
        // 商品可执行文件名
        public string ExeName { get; set; }
        // 折扣描述
        public string DiscountText { get; set; }
        // 可观察的特性集合
        public ObservableCollection<Feature> Features { get; set; }

        public SoftwareInfo()
        {
            // Starts with an empty collection so bindings can add features and receive collection
            // change notifications. Assigning a new collection raises no notice, since this class
            // does not implement property change notification.
            Features = new ObservableCollection<Feature>();
        }
    }

    /// <summary>
    /// One feature entry, an icon URL and a description, with no change notification.
    /// </summary>
    public class Feature
    {
        public string IconImg { get; set; }
        public string Description { get; set; }
    }
}
