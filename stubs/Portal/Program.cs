// 替身: 厂商门户网站的简单替身 (广告与登录服务). 通过 http_proxy 代替门户主机, 绝对形式的请求由 Kestrel 接收.
// 设置 --data 目录: control.txt 为控制页的内容 (例如 "VISCOM VISCOM1"), accounts.txt 每行一个 "用户名 密码", 上传的文件存入 uploads/
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication app = WebApplication.Create(args);
string strDataDir = app.Configuration["data"] ?? ".";

string ReadSetting(string strFile) => File.Exists(Path.Combine(strDataDir, strFile)) ? File.ReadAllText(Path.Combine(strDataDir, strFile)) : "";
bool IsAccount(HttpRequest request) => ReadSetting("accounts.txt").Split('\n').Any(strLine => strLine.Trim() != "" && strLine.Trim() == request.Query["username"] + " " + request.Query["password"]);

app.MapGet("/myoindex.php", () => ReadSetting("control.txt"));
app.MapGet("/social-galleries/index.php/login2", (HttpRequest request) => IsAccount(request) ? "success" : "failure");
app.MapPost("/social-galleries/index.php/upload", async (HttpRequest request) =>
{
    if (!IsAccount(request))
        return "failure";
    string strBase64 = await new StreamReader(request.Body).ReadToEndAsync();
    Directory.CreateDirectory(Path.Combine(strDataDir, "uploads"));
    await File.WriteAllBytesAsync(Path.Combine(strDataDir, "uploads", Path.GetFileName(request.Query["filename"].ToString())), Convert.FromBase64String(strBase64));
    return "success";
});

app.Run();
