/*
 * Shape of the Version endpoint response: a success flag and a message, plus an Info with the
 * purchasable versions and a customer service URL. GetDataBase returns the whole object, or null
 * when an error other than its custom one occurs.
 */
using System.Collections.Generic;

namespace DalnoMex.SoftwareEC.V3.WPF.Models
{
    public class SoftwareVersionRequestResult
    {
        public string message { get; set; }
        public bool success { get; set; }
        public Info data { get; set; }
        public class Datum
        {
            public int id { get; set; }  // 版本唯一标识
            public string name { get; set; } // 版本名称
            public decimal price { get; set; }  // 版本的价格
            public decimal reduce { get; set; } // 减免金额
            public int seconds { get; set; } // 持续时间，可能是订阅或特定时间段
        }

        public class Info
        {
            public List<Datum> versions { get; set; } // 版本列表，包含多个定义的版本
            public string customServiceUrl { get; set; } // 客服联系URL或页面
        }
    }
}
