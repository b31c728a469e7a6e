/*
 * Response envelope for the CreateOrder and GetDiscountOrder posts. GetDataBase hands callers only
 * the nested Data, and only when success is true. That Data's tradeNumber is what CheckOrder
 * polling takes.
 */
namespace DalnoMex.SoftwareEC.V3.WPF.Models
{
    public class GetQRCodeResult
    {
        public string message { get; set; }                  // 结果消息
        public Data data { get; set; }                       // 使用Data类来表示其内部结构更清晰
        public bool success { get; set; }                    // 函数操作是否成功标识

        public class Data
        {
            public string payment { get; set; }    // 二维码的链接
            public decimal price { get; set; }     // 本次支付金额
            public decimal reduce { get; set; }    // 本次优惠的金额
            public string data { get; set; }       // 二维码链接的详细信息，通常加载图片链接
            public string tradeNumber { get; set; } // 内部订单号
        }
    }
}
