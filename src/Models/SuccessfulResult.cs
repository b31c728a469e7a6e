/*
 * Result shape for the CheckOrder and CheckHistoryOrder requests. CheckOrderData.purchaseCompleted
 * is the flag that ends order polling. versionList holds VersionGift items whose install state the
 * UI can observe as it changes. VersionGift uses the CommunityToolkit source generator: each field
 * marked ObservableProperty gets a public property with change notification, which is why these
 * classes are partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace DalnoMex.SoftwareEC.V3.WPF.Models
{
    public partial class SuccessfulResult
    {
        public string message { get; set; }
        public CheckOrderData data { get; set; }
        public bool success { get; set; }

        public class CheckOrderData
        {
            public bool purchaseCompleted { get; set; }
            public string downloadUrl { get; set; }
            public string customServiceUrl { get; set; }
            public string versionName { get; set; }
            public string courseUrl { get; set; }
            public List<VersionGift> versionList { get; set; }
        }

        public enum VersionStatus
        {
            ReadyToDownload,    // 准备下载
            Downloading,        // 下载中
            Downloaded,         // 下载完成
            ReadyToInstall,     // 准备安装
            Installed          // 已安装
        }
        /// <summary>
        /// 版本信息类
        /// </summary>
        public partial class VersionGift : ObservableObject
        {
            public string versionName { get; set; }       // 版本名称
            public string downloadUrl { get; set; }       // 下载链接
            public string description { get; set; }       // 版本描述
            public bool autoInstall { get; set; }         // 是否自动安装
            [ObservableProperty]
            private VersionStatus _status = VersionStatus.ReadyToInstall;
            public string ButtonText => "立即安装";

            public string ButtonStyle => Status == VersionStatus.ReadyToInstall? "ButtonInstall" : "ButtonPrimary";
            
            public bool ShowProgress => Status != VersionStatus.ReadyToDownload;
            
            [ObservableProperty]
            private int _progressValue;

            [ObservableProperty]
            private string _progressMessage;

            /// <summary>
            /// Generated hook that runs after Status changes. ButtonStyle and ShowProgress derive
            /// from Status, so they and ButtonText are re-announced here for bindings.
            /// </summary>
            partial void OnStatusChanged(VersionStatus value)
            {
                OnPropertyChanged(nameof(ButtonText));
                OnPropertyChanged(nameof(ButtonStyle));
                OnPropertyChanged(nameof(ShowProgress));
            }
        }
    }
}
