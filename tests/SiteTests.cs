// Drives the started site (./start.sh test) over HTTP, as a browser would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

public class SiteTests
{
    const string Site = "http://127.0.0.1:8080";
    /// <summary>
    /// The cookie container carries the session cookie from LogIn to later calls, and with
    /// redirects off a response keeps its Location header, which LogIn reads.
    /// </summary>
    readonly HttpClient web = new(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

    /// <summary>
    /// GetStringAsync throws on a status that is not a success, so a failing page fails the test.
    /// </summary>
    string Get(string path) => web.GetStringAsync(Site + path).Result;

    HttpResponseMessage Post(string path, params string[] pairs)
    {
        var form = new Dictionary<string, string>();
        // Pairs alternate name and value; a repeated name keeps its last value, and an odd count
        // throws when it reads past the end.
        for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
        return web.PostAsync(Site + path, new FormUrlEncodedContent(form)).Result;
    }

    string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// A login counts as successful only when it redirects to the dashboard; a failed login has no
    /// Location and the check fails on null.
    /// </summary>
    void LogIn() => Assert.Equal("/Home/dashboard", Post("/Login/Index", "userid", "admin", "password", "admin123").Headers.Location?.OriginalString);

    /// <summary>
    /// For example, "T" plus the first 8 hex digits of a GUID gives a 9-character code, fresh on
    /// each call, so runs never reuse a card.
    /// </summary>
    static string NewCode() => "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// The button argument picks the submit button sent with the form: SaveQuick saves the card,
    /// while CancelQuick clears it.
    /// </summary>
    static string[] Card(string code, string name, string button = "SaveQuick") => new[] { "empcode", code, "empname", name, "designation", "Cook",
        "department", "Canteen", "fromdt", "01/01/2026", "todt", "31/12/2026", "breakfast", "Yes", "lunch", "Yes", "dinner", "No", button, "Save" };

    string CreateCard(string name, string code = null)
    {
        code ??= NewCode();
        // The capture must come first: without it CreateCard answers "Please Upload Image", as
        // CreateCardRefusesIncompleteCards checks.
        Assert.Equal("true", Text(Post("/Home/SaveCapture", "data", "data:image/jpeg;base64,/9j/4AAQSkZJRg==")));
        // Success is seen as a script that sends the browser to the print page with the
        // URL-escaped code.
        Assert.Contains("RptCardPrint.aspx?YourDataKey=" + Uri.EscapeDataString(code) + "';", Text(Post("/Home/CreateCard", Card(code, name))));
        return code;
    }

    [Fact]
    public void PagesAskForLoginWithoutASession()
    {
        Assert.Contains("Your session expired", Get("/Home/dashboard"));
        Assert.Contains("Your session expired", Get("/Home/CreateCard"));
        Assert.Contains("Your session expired", Get("/Home/EditEmp?empno=X"));
        var form = Get("/Login/Index");
        Assert.Contains("name=\"userid\"", form);
        Assert.Contains("type=\"password\"", form);
    }

    [Fact]
    public void LogInAcceptsOnlyTheRightPassword()
    {
        Assert.Contains("Login Failed !", Text(Post("/Login/Index", "userid", "admin", "password", "wrong")));
        Assert.Contains("Login Failed !", Text(Post("/Login/Index", "userid", "", "password", "admin123")));
        LogIn();
    }

    [Fact]
    public void CreatedCardShowsOnDashboardAndItsPrint()
    {
        LogIn();
        var code = CreateCard("Ravi Kumar");
        Assert.Contains(code, Get("/Home/dashboard"));
        Assert.Contains("\"empname\":\"Ravi Kumar\"", Get("/Home/_dashboard"));
        // A new client has no session cookie, so the JSON list comes back empty.
        Assert.Equal("[]", new HttpClient().GetStringAsync(Site + "/Home/_dashboard").Result);
        // This code starts with the first code and adds a quote and an ampersand, so the print
        // check below also shows that the first code still yields its own row.
        CreateCard("Ravi Kumar", code + "'O&1");
        Assert.Matches("<td>" + code + "</td><td>Ravi Kumar</td><td>Cook</td><td>Canteen</td><td>01/01/2026</td>", Get("/RptCardPrint.aspx?YourDataKey=" + code));
    }

    [Fact]
    public void CreateCardRefusesIncompleteCards()
    {
        LogIn();
        var code = NewCode();
        Assert.Contains("Please Enter Employe Card", Text(Post("/Home/CreateCard", Card("", "Meena"))));
        Assert.Contains("Please Enter Employe Name", Text(Post("/Home/CreateCard", Card(code, ""))));
        // Card code and name are present, but no capture has been posted in this session.
        Assert.Contains("Please Upload Image", Text(Post("/Home/CreateCard", Card(code, "Meena"))));
        Assert.Contains("Data Cleared", Text(Post("/Home/CreateCard", Card(code, "Meena", "CancelQuick"))));
        // A count of 0 shows that cancelling saved nothing.
        Assert.Contains("\"empcnt\":0", Get("/Home/ChkDupEmpNo/" + code));
    }

    [Fact]
    public void EditChangesTheCardAndKeepsItsPhoto()
    {
        LogIn();
        var code = CreateCard("Anil");
        Assert.Contains("\"empcnt\":1", Get("/Home/ChkDupEmpNo/" + code));
        var page = Get("/Home/EditEmp?empno=" + code);
        // The photo URL is the first img src on the edit page; the test then requires its bytes to
        // equal the uploaded data.
        var photo = Regex.Match(page, "<img src=\"([^\"]+)\"").Groups[1].Value;
        Assert.Equal(Convert.FromBase64String("/9j/4AAQSkZJRg=="), web.GetByteArrayAsync(Site + photo).Result);
        // The regex requires a positive number, so a missing or zero trnno leaves an empty value.
        var trnno = Regex.Match(page, "name=\"trnno\" type=\"hidden\" value=\"([1-9][0-9]*)\"").Groups[1].Value;
        var newCode = NewCode() + "'O&1";
        Assert.Contains("YourDataKey=" + Uri.EscapeDataString(newCode) + "';",
            Text(Post("/Home/EditEmp", Card(newCode, "Anil Menon").Concat(new[] { "trnno", trnno }).ToArray())));
        // The old code no longer counts, so the edit renamed the card instead of adding one.
        Assert.Contains("\"empcnt\":0", Get("/Home/ChkDupEmpNo/" + code));
        page = Get("/Home/EditEmp?empno=" + Uri.EscapeDataString(newCode));
        Assert.Contains("value=\"Anil Menon\"", page);
        Assert.Contains(photo, page);
    }

    [Fact]
    public void PunchShowsInMealDetails()
    {
        LogIn();
        var code = CreateCard("Latha");
        // The punch lookup fills only the name and meal choices; the other fields come back null.
        Assert.Contains("\"empname\":\"Latha\",\"designation\":null,\"department\":null,\"fromdt\":null,\"todt\":null,\"lunch\":\"Yes\",\"breakfast\":\"Yes\",\"dinner\":\"No\"", Get("/Home/ReadBarcode/" + code));
        Assert.Contains("\"empname\":null", Get("/Home/ReadBarcode/NOSUCHCODE"));
        Assert.Contains("<option value=\"2\">Lunch</option>", Get("/Home/PunchDetail"));
        // Type 2 is Lunch, matching the option checked above, and the date 2026-12-01 must show in
        // the meal list as 01/12/2026 00:00.
        Assert.Equal("\"Record Saved \"", Text(Post("/Home/AddStockItem", "empcode", code, "punchdt", "2026-12-01", "typ", "2", "crtid", "admin")));
        Assert.Contains("<td>01/12/2026 00:00</td><td>Lunch</td>", Get("/Home/MealDetails?empno=" + code));
        Assert.Contains("\"typ\":\"Lunch\"", Get("/Home/_MealDetails?empno=" + code));
        // Without a session cookie the meal JSON is empty.
        Assert.Equal("[]", new HttpClient().GetStringAsync(Site + "/Home/_MealDetails?empno=" + code).Result);
    }
}
