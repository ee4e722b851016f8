// Log in, guest login, log out and register, through the program's own login and register pages.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Every flow on these pages starts with this: it picks language entry 0 and presses the enter
    /// button so the login page is reached. The trailing newline lets further commands be appended
    /// directly.
    /// </summary>
    const string Enter = "select LanguagePanel/Language 0\nclick LanguagePanel/EnterBtn\n";

    /// <summary>
    /// Builds one command script. AppRun.Run splits it on '\n' and sends each line. The closing
    /// "wait 2" gives the login answer time to arrive before later commands run.
    /// </summary>
    static string Login(string phone, string pass)
    {
        return Enter + "type LoginPanel/Phone " + phone + "\ntype LoginPanel/Password " + pass + "\nclick LoginPanel/LoginBtn\nwait 2\n";
    }

    /// <summary>
    /// Counts literal, non-overlapping occurrences. Regex.Escape keeps text such as "[INFO red]"
    /// from being read as a character class; for example, "ab ab" holds "ab" twice.
    /// </summary>
    static int Count(string text, string part)
    {
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    /// <summary>
    /// Gives "139" followed by a random number from 10000000 to 99999998 (Next excludes its upper
    /// bound), so always 11 digits. This makes a clash with a user registered on an earlier run
    /// unlikely.
    /// </summary>
    static string NewPhone()
    {
        return "139" + Random.Shared.Next(10000000, 99999999);
    }

    // The register page filled in so that every check of the page passes.
    static string RegisterForm(string user, string imgcode)
    {
        // The password and its confirmation are the same 6 characters, the length the page needs
        // as RegisterChecksFailInOrder shows. The verification code is left for the caller to
        // type.
        return "toggle RegisterPanel/Agree on\ntype RegisterPanel/User " + user + "\ntype RegisterPanel/Password abcdef\ntype RegisterPanel/Password2 abcdef\n" +
            "type RegisterPanel/Nickname Newbie\ntype RegisterPanel/ImgCode " + imgcode + "\n";
    }

    [Fact]
    public void RightLoginShowsGroupPageAndIsRemembered()
    {
        // The same data folder is used for both runs, so the second run sees what the first one
        // stored.
        string dir = AppRun.NewDataDir();
        string output = AppRun.Run(dir, Login("13800000001", "123456") + "show LoginUICanvas");
        Assert.Contains("[INFO green] Logged in: Teacher Li", output);
        // "- Login" is followed by "\n" so that the hidden-line check cannot match "- LoginPanel"
        // or other names that begin with Login.
        Assert.Contains("- Login\n", output);
        Assert.Contains("+ SelectGroupPanel", output);
        Assert.Contains("Text \"Demo School\"", output);
        Assert.Contains("Text \"Auto Hall\"", output);
        // A second program start with no login: the phone comes back from the data folder, while
        // the password is not kept.
        string again = AppRun.Run(dir, "show LoginPanel");
        Assert.Contains("Phone [13800000001]", again);
        Assert.Contains("Password []", again);
    }

    [Theory]
    [InlineData("13800000001", "wrong", "[INFO red] Wrong password")]
    [InlineData("13900000000", "123456", "[INFO red] No such user")]
    public void RefusedLoginShowsInfoAndLoginWorksAgain(string phone, string pass, string info)
    {
        // After the refusal, the login button is clicked again with the fields unchanged, so a
        // second identical message proves the page still accepts logins.
        string output = AppRun.Run(AppRun.NewDataDir(), Login(phone, pass) + "click LoginPanel/LoginBtn\nwait 2\nshow Login");
        // Exactly 2: one message from each click.
        Assert.Equal(2, Count(output, info));
        Assert.Contains("+ LoginPanel", output);
    }

    [Fact]
    public void LoginWithServerStoppedShowsRequestError()
    {
        string output = AppRun.Run(AppRun.NewDataDir(), Login("13800000001", "123456"), "server=localhost:1");
        Assert.Contains("[INFO red] Login request failed: Cannot connect to destination host", output);
    }

    [Fact]
    public void LoginThatNeverAnswersTimesOutAndEnablesLogin()
    {
        // Port 0 lets the OS pick a free port. The listener accepts connections but never answers,
        // so the login request hangs until the program's own timeout.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // Shows the button while the request is pending, then tries a second click. After 8
            // seconds it shows the button again.
            string output = AppRun.Run(AppRun.NewDataDir(), Login("13800000001", "123456") + "show LoginPanel/LoginBtn\nclick LoginPanel/LoginBtn\nwait 8\nshow LoginPanel/LoginBtn",
                "server=localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // During the request the button is disabled, so the second click is refused with the
            // "not clickable" line.
            Assert.Contains("+ LoginBtn (disabled)", output);
            Assert.Contains("! LoginPanel/LoginBtn is not clickable", output);
            Assert.Contains("[INFO red] Login request failed: Request timeout", output);
            // The "\n" rules out "(disabled)": after the timeout the button is enabled again.
            Assert.Contains("+ LoginBtn\n", output);
        }
        finally
        {
            // Stopping the listener in finally frees the port even when an assert fails.
            listener.Stop();
        }
    }

    [Fact]
    public void GuestLoginForgetsItsCredentials()
    {
        string dir = AppRun.NewDataDir();
        // Without the guestlogin setting, the guest button is hidden.
        Assert.Contains("- GuestLoginBtn", AppRun.Run(dir, "show LoginPanel"));
        string output = AppRun.Run(dir, Enter + "click LoginPanel/GuestLoginBtn\nwait 2\nshow LoginPanel\nshow ChannelPanel/SelectRoomPanel\nclick SelectRoomPanel/ReturnBtn\nwait 1\nshow Login", "guestlogin=true");
        Assert.Matches(@"\[INFO green\] Logged in: guestusr_\d{6}", output);
        Assert.Contains("+ SelectRoomPanel", output);
        // Two blank phones: one from the show right after the guest login, one from the show after
        // returning to the login page.
        Assert.Equal(2, Count(output, "Phone []"));
        // A later start with the same data folder still has no phone, so the guest login stored
        // nothing.
        Assert.Contains("Phone []", AppRun.Run(dir, "show LoginPanel", "guestlogin=true"));
    }

    [Fact]
    public void SignOutClearsRememberedPhone()
    {
        string dir = AppRun.NewDataDir();
        // Signs out with the room page's button right after the login.
        string output = AppRun.Run(dir, Login("13800000002", "abc123") + "click SelectRoomPanel/SignOutBtn\nwait 1\nshow LoginUICanvas");
        Assert.Contains("+ Login\n", output);
        Assert.Contains("- ChannelPanel", output);
        Assert.Contains("Phone []", output);
        // A new start with the same folder also shows a blank password.
        Assert.Contains("Password []", AppRun.Run(dir, "show LoginPanel"));
    }

    // The logout message and the group page's return button: login page, room choice hidden, the phone still remembered; a new login works.
    [Theory]
    [InlineData("msg 201 \"\"")]
    [InlineData("click SelectRoomPanel/ReturnBtn")]
    public void LogoutReturnsToLoginPage(string logout)
    {
        // Both ways of leaving keep the fields filled. The later login click therefore works
        // without retyping, and the account's login message appears twice.
        string output = AppRun.Run(AppRun.NewDataDir(), Login("13800000002", "abc123") + logout + "\nwait 1\nshow LoginUICanvas\nclick LoginPanel/LoginBtn\nwait 2\nshow ChannelPanel");
        Assert.Contains("+ Login\n", output);
        Assert.Contains("- ChannelPanel", output);
        Assert.Contains("Phone [13800000002]", output);
        Assert.Equal(2, Count(output, "Logged in: Student Wang"));
        Assert.Contains("+ ChannelPanel", output);
    }

    [Fact]
    public void RegisterPageLoadsImageCodeAndCloses()
    {
        // The second CodeImage click comes right after the first and is refused with the wait
        // notice. The third comes 1.2 s later.
        string output = AppRun.Run(AppRun.NewDataDir(), Enter + "click LoginPanel/RegisterBtn\nwait 1\nshow LoginUICanvas\nclick RegisterPanel/CodeImage\nclick RegisterPanel/CodeImage\nwait 1.2\n" +
            "click RegisterPanel/CodeImage\nwait 0.5\nclick RegisterPanel/CloseBtn\nwait 0.5\nshow LoginUICanvas");
        // Three image requests are expected in all, across the page opening and the three clicks,
        // one click being refused.
        Assert.Equal(3, Count(output, "/usergetregisterimg?regcode="));
        Assert.Contains("[INFO white] Please wait a moment before a new image code", output);
        Assert.Contains("- Login\n", output);
        Assert.Contains("+ RegisterPanel", output);
        // LastIndexOf limits the check to the final show, made after CloseBtn.
        Assert.Contains("+ Login\n", output.Substring(output.LastIndexOf("LoginUICanvas")));
        Assert.Contains("- RegisterPanel", output.Substring(output.LastIndexOf("LoginUICanvas")));
    }

    // Each check of Get code and Submit failing once, in the page's order.
    [Fact]
    public void RegisterChecksFailInOrder()
    {
        // Each step fixes one field and clicks both Get code and Submit, so each message is
        // expected twice. The last step fixes the nickname and clicks Submit only, so the
        // verification-code message appears once.
        string output = AppRun.Run(AppRun.NewDataDir(), Enter + "click LoginPanel/RegisterBtn\nwait 1\n" +
            "click RegisterPanel/GetCodeBtn\nclick RegisterPanel/SubmitBtn\ntoggle RegisterPanel/Agree on\n" +
            "type RegisterPanel/User 12345\nclick RegisterPanel/GetCodeBtn\nclick RegisterPanel/SubmitBtn\n" +
            "type RegisterPanel/User 13811112222\ntype RegisterPanel/Password abcdef\ntype RegisterPanel/Password2 abcdeg\nclick RegisterPanel/GetCodeBtn\nclick RegisterPanel/SubmitBtn\n" +
            "type RegisterPanel/Password abcde\ntype RegisterPanel/Password2 abcde\nclick RegisterPanel/GetCodeBtn\nclick RegisterPanel/SubmitBtn\n" +
            "type RegisterPanel/Password abcdef\ntype RegisterPanel/Password2 abcdef\ntype RegisterPanel/ImgCode ABC\nclick RegisterPanel/GetCodeBtn\nclick RegisterPanel/SubmitBtn\n" +
            "type RegisterPanel/ImgCode ABCD\ntype RegisterPanel/Nickname abc\nclick RegisterPanel/GetCodeBtn\nclick RegisterPanel/SubmitBtn\n" +
            "type RegisterPanel/Nickname Newbie\ntype RegisterPanel/Code 123\nclick RegisterPanel/SubmitBtn\nwait 0.5");
        // Only info lines are compared, in output order. Take(13) ignores anything printed after
        // the last Submit.
        string[] infos = output.Split('\n').Where(l => l.StartsWith("[INFO")).ToArray();
        Assert.Equal(new[]
        {
            "[INFO yellow] Please agree to the user agreement first", "[INFO yellow] Please agree to the user agreement first",
            "[INFO red] Please enter a valid phone number or e-mail", "[INFO red] Please enter a valid phone number or e-mail",
            "[INFO red] The passwords do not match", "[INFO red] The passwords do not match",
            "[INFO red] The password needs at least 6 characters", "[INFO red] The password needs at least 6 characters",
            "[INFO red] Please enter the 4-character image code", "[INFO red] Please enter the 4-character image code",
            "[INFO red] The nickname is too short or blank", "[INFO red] The nickname is too short or blank",
            "[INFO red] Please enter the verification code",
        }, infos.Take(13).ToArray());
    }

    [Fact]
    public void RegisterWithServerStoppedShowsRequestErrors()
    {
        // Both requests go to the refused port. Each reports with its own prefix.
        string output = AppRun.Run(AppRun.NewDataDir(), Enter + "click LoginPanel/RegisterBtn\nwait 1\n" + RegisterForm("13811112222", "ABCD") +
            "type RegisterPanel/Code 123456\nclick RegisterPanel/GetCodeBtn\nwait 0.5\nclick RegisterPanel/SubmitBtn\nwait 0.5", "server=localhost:1");
        Assert.Contains("[INFO red] Code request failed: Cannot connect to destination host", output);
        Assert.Contains("[INFO red] Registration request failed: Cannot connect to destination host", output);
    }

    // An e-mail with a plus sign and a nickname with "&" reach the server as typed.
    [Fact]
    public void RegistrationReturnsToLoginWithFieldsFilledIn()
    {
        // The random part keeps the address new on every run. The plus sign is why SmsCode escapes
        // the user.
        string mail = "li+" + NewPhone() + "@x.com";
        using (Session s = new Session(AppRun.NewDataDir()))
        {
            s.Send(Enter + "click LoginPanel/RegisterBtn");
            // The nickname typed after RegisterForm replaces the form's nickname.
            s.Send(RegisterForm(mail, ImageCode(s, 1)) + "type RegisterPanel/Nickname Tom&Jerry\nclick RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO green] Verification code sent to your e-mail");
            s.Send("type RegisterPanel/Code " + SmsCode(mail) + "\nclick RegisterPanel/SubmitBtn\nwait 1\nshow LoginUICanvas\nclick LoginPanel/LoginBtn\nwait 2\nshow ChannelPanel");
            // Waiting for the nickname in the login message shows that the "&" came back intact.
            string output = s.WaitFor("Logged in: Tom&Jerry");
            Assert.Contains("[INFO green] Registered, please log in", output);
            Assert.Contains("Phone [" + mail + "]", output);
            Assert.Contains("Password [abcdef]", output);
            // The register page's fields are blank after a successful registration.
            Assert.Contains("- RegisterPanel\n    + User []\n    + Nickname []\n    + Password []", output);
        }
    }

    // Every answer of userregister (Get code) and userregistercheck (Submit) the page knows, as the server stand-in gives them.
    [Fact]
    public void RegisterShowsEachServerAnswer()
    {
        // phone is registered step by step. other never gets a code, which yields the "not passed"
        // answer.
        string phone = NewPhone();
        string other = NewPhone();
        using (Session s = new Session(AppRun.NewDataDir()))
        {
            // This user is an existing account, so Get code answers that the user exists.
            s.Send(Enter + "click LoginPanel/RegisterBtn\nwait 1\n" + RegisterForm("13800000001", "ABCD") + "click RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO red] This user already exists");
            // A new user, but the typed image code is wrong.
            s.Send("type RegisterPanel/User " + phone + "\nclick RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO red] Wrong image code");
            s.Send("type RegisterPanel/ImgCode " + ImageCode(s, 2) + "\nclick RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO green] Verification code sent to your phone");
            // An immediate repeat is not accepted.
            s.Send("click RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO yellow] Request not accepted, please wait and try again");
            s.Send("wait 1\nclick RegisterPanel/CodeImage");
            // A fresh image and code for the same user: the code was already sent.
            s.Send("type RegisterPanel/ImgCode " + ImageCode(s, 3) + "\nclick RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO yellow] A code was sent already, please wait");
            s.Send("wait 1\nclick RegisterPanel/CodeImage");
            // An e-mail user under the .invalid domain gets the e-mail failure answer.
            s.Send("type RegisterPanel/ImgCode " + ImageCode(s, 4) + "\ntype RegisterPanel/User a@x.invalid\nclick RegisterPanel/GetCodeBtn");
            s.WaitFor("[INFO red] Could not send the e-mail code");
            s.Send("type RegisterPanel/User " + other + "\ntype RegisterPanel/Code 123456\nclick RegisterPanel/SubmitBtn");
            s.WaitFor("[INFO yellow] Verification not passed, check your input");
            // Picks a code sure to differ from the real one.
            string wrong = SmsCode(phone) == "000000" ? "111111" : "000000";
            s.Send("type RegisterPanel/User " + phone + "\ntype RegisterPanel/Code " + wrong);
            // Five wrong submits, spaced 0.3 s apart. The first four are answered with "wrong
            // code" and the fifth with "too many attempts".
            for (int i = 0; i < 5; i++)
            {
                s.Send("click RegisterPanel/SubmitBtn\nwait 0.3");
            }
            string output = s.WaitFor("[INFO red] Too many attempts, please try later");
            Assert.Equal(4, Count(output, "[INFO red] Wrong verification code"));
        }
    }

    // The n-th image code the register page loaded, as the server stand-in prints it.
    static string ImageCode(Session s, int n)
    {
        // WaitFor returns the whole output, and Match takes its first regcode, so every lookup
        // uses the regcode of the page's first image request.
        string regcode = Regex.Match(s.WaitFor("regcode="), "regcode=(\\w+)").Groups[1].Value;
        return Session.Until(() => AppRun.ServerLines.Select(l => Regex.Match(l, "image code for regcode " + regcode + ": (\\w+)")).Where(m => m.Success).Skip(n - 1).FirstOrDefault()?.Groups[1].Value, "image code " + n);
    }

    static string SmsCode(string user)
    {
        // LastOrDefault takes the newest code printed for the user. Escaping is needed because
        // e-mails hold "+" and ".".
        return Session.Until(() => AppRun.ServerLines.Select(l => Regex.Match(l, "code for " + Regex.Escape(user) + ": (\\d+)")).LastOrDefault(m => m.Success)?.Groups[1].Value, "code for " + user);
    }
}
