/*
 * Client for the store API, used to list versions, create orders and wait for payment. A shared
 * instance is created lazily. Each instance owns an HttpClient that bypasses any proxy and gives
 * up after 5 s, wrapped in an HttpService that performs the typed GET and POST calls. The order
 * posts return payment data carrying a tradeNumber, which is what CheckOrder polling takes. Each
 * method handles failures differently, so callers must expect null, HttpRequestException,
 * TimeoutException or propagated exceptions depending on the call.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoMex.SoftwareEC.V3.WPF.Service;

namespace DalnoMex.SoftwareEC.V3.WPF.Models
{
    public class GetDataBase
    {
        // The setting STORE_API points the client at another server, read when a GetDataBase is created.
        private readonly string BaseApiPath = Environment.GetEnvironmentVariable("STORE_API") ?? "https://v4.store.example/api/Client/";
        private readonly HttpService httpService;

        private static GetDataBase _instance;

        public static GetDataBase Instance
        {
            get
            {
                // Created on first read and reused afterward. The constructor stays public, so
                // other code can still make separate instances, each with its own HttpClient.
                if (_instance == null)
                {
                    _instance = new GetDataBase();
                }
                return _instance;
            }
        }

        public GetDataBase()
        {
            var httpClient = new HttpClient(new HttpClientHandler { Proxy = null, UseProxy = false });
            // Applies to every request, so each CheckOrder poll below spends at most about 5 s on
            // the network on top of its 3.5 s wait.
            httpClient.Timeout = TimeSpan.FromSeconds(5); 
            httpService = new HttpService(httpClient);
        }

        public async Task<SoftwareVersionRequestResult> GetVersionDataAsync(int softwareId)
        {
            string url = $"{BaseApiPath}Version?softwareId={softwareId}";
            // A CustomHttpRequestException reaches the caller. Any other error is written to the
            // console and turned into a null result, which callers must check.
            try
            {
                return await httpService.GetAsync<SoftwareVersionRequestResult>(url);
            }
            catch (HttpService.CustomHttpRequestException cex)
            {
                throw cex;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching software version data: " + ex.Message);
                return null;
            }
        }


        public async Task<GetQRCodeResult.Data> PostQRCodeDataAsync(string phoneNumber, int versionId, int softwareId)
        {
            string url = $"{BaseApiPath}CreateOrder";

            var data = new Dictionary<object, object>
            {
                {"softwareId", softwareId },
                {"versionId", versionId },
                {"telephone", phoneNumber }
            };

            try
            {
                // A success flag of false throws inside this try, so the catch below handles it
                // too. Every failure, including a null result, reaches the caller as
                // HttpRequestException with the first error as InnerException.
                var result = await httpService.PostAsync<GetQRCodeResult>(url, data);
                //检查结果
                if (result.success)
                {
                    //处理成功的请求   
                    return result.data;
                }
                else
                {
                    // 处理请求成功但服务器返回的数据表明操作未成功的情况
                    throw new Exception("请求成功但处理失败，未获得有效数据。");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("请求失败: " + ex.Message);
                throw new HttpRequestException("向服务器发送请求失败，请检查网络连接或联系支持团队。", ex);
            }
        }
        public async Task<GetQRCodeResult.Data> PostDiscountOrderAsync(string telephone,string tradeNumber)
        {
            string url = $"{BaseApiPath}GetDiscountOrder";
            var data = new Dictionary<object, object>
            {
                {"telephone", telephone },
                {"tradeNumber", tradeNumber }
            };

            try
            {
                // Same handling as PostQRCodeDataAsync, with the discount lookup keyed by
                // telephone and trade number.
                var result = await httpService.PostAsync<GetQRCodeResult>(url, data);
                //检查结果
                if (result.success)
                {
                    //处理成功的请求   
                    return result.data;
                }
                else
                {
                    // 处理请求成功但服务器返回的数据表明操作未成功的情况
                    throw new Exception("请求成功但处理失败，未获得有效数据。");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("请求失败: " + ex.Message);
                throw new HttpRequestException("向服务器发送请求失败，请检查网络连接或联系支持团队。", ex);
            }
        }

        /// <summary>
        /// 启动轮询以检查订单状态。
        /// </summary>
        /// <param name="telephone">用户的电话号码。</param>
        /// <param name="tradeNumber">订单的交易编号。</param>
        /// <param name="cancellationToken">用于取消轮询的标记。</param>
        /// <returns>返回订单数据。</returns>
        public async Task<SuccessfulResult.CheckOrderData> GetCheckOrderDataAsync(string telephone, string tradeNumber, CancellationToken cancellationToken)
        {
            string url = $"{BaseApiPath}CheckOrder?telephone={telephone}&tradeNumber={tradeNumber}";

            SuccessfulResult.CheckOrderData orderData = null;
            bool orderCompleted = false;
            int times = 0;
            log.Info("轮询开始==========>");
            // 重复轮询，直到订单完成或操作被取消  
            while (!orderCompleted)
            {
                // Cancelling during the delay throws inside the try and is only logged, so this
                // check is what ends the loop on the next pass.
                cancellationToken.ThrowIfCancellationRequested();
                // Checked before waiting, so at most 200 requests are made. At 3.5 s each plus
                // request time, that is over 700 s before the TimeoutException.
                if (times >= 200)
                {
                    throw new TimeoutException("订单超时，请重新下单");
                }
                try
                {
                    
                    log.Info("0.等待3.5秒钟后开始请求");
                    await Task.Delay(3500, cancellationToken);
                    log.Info("1.请求开始");
                    // 发送GET请求检查订单状态
                    var result = await httpService.GetAsync<SuccessfulResult>(url);
                    log.Info("2.请求结束");
                    log.Info("3.获取到详细数据" + System.Text.Json.JsonSerializer.Serialize(result));
                    //检查结果
                    if (result.success)
                    {
                        //处理成功的请求  
                        orderData = result.data;

                        // 检查返回的数据是否表明订单已经完成
                        if (orderData != null && orderData.purchaseCompleted)
                        {
                            // 如果订单完成，设置标志以退出循环
                            orderCompleted = true;
                            log.Info("4.有订单结果了！");
                        }
                        else
                        {
                            log.Info("5.没有订单结果！");
                        }
                    }
                    else
                    {
                        log.Warn("6.服务器没有查询到数据");
                    }
                }
                catch (Exception ex)
                {
                    // Any request or deserialization error counts as one attempt, and polling
                    // continues.
                    log.Error("7.发生请求异常", ex);
                }
                times += 1;
            }
            log.Info("轮询结束==========>");
            // The loop exits only through a completed purchase, so a returned value always has
            // purchaseCompleted set.
            return orderData;
        }
        public async Task<SuccessfulResult.CheckOrderData> GetCheckHistoryOrderDataAsync(string telephone)
        {
            string url = $"{BaseApiPath}CheckHistoryOrder?telephone={telephone}";
            SuccessfulResult.CheckOrderData orderData = null;

            // A single GET with no retry and no local error handling. Transport errors propagate,
            // success false throws with the server's message, and success true may still return
            // null data.
            var result = await httpService.GetAsync<SuccessfulResult>(url);

            if (result.success)
            {
                orderData = result.data;
            }
            else
            {
                throw new Exception(result.message);
            }
            return orderData;
        }
        /// <summary>
        /// Static logger for the polling trace. As a static field, it is set before any instance
        /// method runs.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(GetDataBase));
    }
}
