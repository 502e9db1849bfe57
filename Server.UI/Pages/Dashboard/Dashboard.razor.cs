/*
 * Backs the dashboard page for a signed-in user. OnInitializedAsync checks the view permission and
 * gets the user profile, from the cascading parameter or else from UserProfileStateService. It
 * then creates the user's upload folder and fills the page state in a fixed order: Refresh lists
 * the folder and totals storage, GetSubscriptions sets the day counts, and GetFileStatistics
 * groups files by extension. The chart sections at the end read the fields those calls left
 * behind, so they must run after them. The remaining helpers format sizes, names and colours for
 * the markup.
 */
using System.IO;
using System.Security.Cryptography;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Infrastructure.Constants;
using Telridor.VelteVio.Server.UI.Services;
using Telridor.VelteVio.Server.UI.Storage.Jobs;
using MudBlazor;
using MudBlazor.Utilities;
using Blazicons;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Application.Common.Security;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Telridor.VelteVio.Server.UI.Pages.Dashboard;

public partial class Dashboard
{
    #region Authentication
    [CascadingParameter] protected Task<AuthenticationState>? AuthState { get; set; } 
    /// <summary>
    /// May arrive null. OnInitializedAsync then tries to load it from UserProfileStateService.
    /// Refresh and GetSubscriptions dereference it without a check, so they are only called once it
    /// is non-null.
    /// </summary>
    [CascadingParameter] private UserProfile? UserProfile { get; set; }
    [Inject] private UserProfileStateService UserProfileStateService { get; set; } = null!;
    [Inject] private ILogger<Dashboard> DashboardLogger { get; set; } = null!;
    #endregion

    [Inject] private ILinkSubscriptionService LinkSubscriptionsService { get; set; } = null!;
    [Inject] private ISubscriptionService SubscriptionsService { get; set; } = null!;
    [Inject] private IStringLocalizer<Dashboard> L { get; set; } = null!;
    [Inject] private DialogServiceHelper DialogServiceHelper { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IMapper Mapper { get; set; } = null!;
    [Inject] private IScopedMediator Mediator { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IValidationService Validator { get; set; } = null!;
    [Inject] private IAuthorizationService AuthService { get; set; } = null!;
    [Inject] private IConfiguration Config { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IApplicationSettings ApplicationSettings { get; set; } = null!;

    private readonly bool IsMobile = false;
    private int RemainingDays;
    private int DurationDays;
    private Position LegendPosition = Position.Bottom;
    private bool _canView;
    private bool IsRenewalSubscription;
    private bool IsUserSubscription;
    private int ElapsedDays;
    private bool IsUnlimitedSubscription;
    /// <summary>
    /// Keyed by lower-cased extension including the dot, such as ".zip". Each value is the number
    /// of files and their summed bytes across the whole user folder tree.
    /// </summary>
    private Dictionary<string, (int count, long totalSize)>? fileStats;
    private bool _isDialogOpen;
    private long fileCount;
    private long folderCount;
    private long totalFileSize;
    /// <summary>
    /// Quota in bytes, kept as a double. It stays 0 unless the profile quota is positive, and a 0
    /// makes the storage chart show 0% used and 100% free.
    /// </summary>
    private double StorageQuota;
    /// <summary>
    /// Bytes used by every file under UserDirectory, recursively, whichever folder Refresh was
    /// given.
    /// </summary>
    private long UsedStorage;
    /// <summary>
    /// StorageQuota minus UsedStorage. This goes negative when the quota is 0 or usage exceeds it.
    /// </summary>
    private double AvailableStorage;
    public string Title { get; set; } = "Dashboard";
    private int Index = -1; //default value cannot be 0 -> first selectedindex is 0.
   
    private int UsageIndex = -1; //default value cannot be 0 -> first selectedindex is 0.
    private int dataSize = 2;
    /// <summary>
    /// Replaced in OnInitializedAsync by the computed used and free percentages and their size
    /// labels.
    /// </summary>
    private double[] UsageData = { 77, 25 };
    private string[] UsageDatalabels = { "Used Space(3.5GB)", "Free Space(1.5GB)" };

    private int SubscriptionIndex = -1; //default value cannot be 0 -> first selectedindex is 0.
    private int SubscriptionDataSize = 2;
    /// <summary>
    /// Replaced in OnInitializedAsync by elapsed and remaining percentages of the subscription
    /// length.
    /// </summary>
    private double[] SubscriptionData = { 77, 25 };
    private string[] Subscriptionlabels = { "Used Days(0)", "Remaining Days(14)" };

    public List<ChartSeries> Series = new List<ChartSeries>() {
        new ChartSeries() { Name = "Zip Files", Data = new double[] { 40, 20, 25, 27, 46, 60, 48, 80, 15 } },
        new ChartSeries() { Name = "Bak Files", Data = new double[] { 19, 24, 35, 13, 28, 15, 13, 16, 31 } },
         new ChartSeries() { Name = "Dmp Files", Data = new double[] { 8, 6, 11, 13, 4, 16, 10, 16, 18 } },
    };

    public string[] XAxisLabels = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep" };

    public double[] dataFiles = { 25, 77, 28, 5 };
    public string[] labelFiles = { "Zip Files", "Bak Files", "Dmp Files", "Other Files" };

    private readonly IEnumerable<Element> Elements = new List<Element>
    {
        new Element { Number = 1, Sign = "H", Name = "Hydrogen", Position = 0, Molar = 1.00794 },
        new Element { Number = 2, Sign = "He", Name = "Helium", Position = 17, Molar = 4.002602 },
        new Element { Number = 3, Sign = "Li", Name = "Lithium", Position = 0, Molar = 6.941 },
        new Element { Number = 4, Sign = "Be", Name = "Beryllium", Position = 1, Molar = 9.012182 },
        new Element { Number = 5, Sign = "C", Name = "Carbon", Position = 13, Molar = 12.0107 },
        new Element { Number = 6, Sign = "O", Name = "Oxygen", Position = 15, Molar = 15.9994 },
    };

    /// <summary>
    /// Items of currentPath shown by the page, with folders first and then files, as Refresh builds
    /// them.
    /// </summary>
    private List<FileItem> fileItems = new();
    private string fileContent = string.Empty;
    private string currentPath = "";
    private string UserDirectory  = string.Empty;
    private List<FileItem> filteredFileItems = new();
    private string searchQuery = string.Empty;
    /// <summary>
    /// Builds the content CSS class string: "pa-5" when IsMobile is false, "px-8" when it is true.
    /// </summary>
    protected string? ContentClassNames => new CssBuilder("flex-grow-1 flex-shrink-1")
    .AddClass("pa-5", !IsMobile)
    .AddClass("px-8", IsMobile)
    .Build();
    #region LifeCycle
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();


        // The cascading authentication state is awaited here. Its user is used for the permission
        // check and, if needed, for the profile fallback.
        var State = await AuthState;
        // Only the policy result is kept. _canView is false when the "Permissions.Dashboards.View"
        // policy fails.
        _canView = (await AuthService.AuthorizeAsync(State.User, "Permissions.Dashboards.View")).Succeeded;

       

      
        Title = L["Dashboard"];



        DashboardLogger.LogInformation("Dashboard OnInitializedAsync - UserProfile is {IsNull}",
            UserProfile == null ? "NULL" : "NOT NULL");

        // Fallback: Try to initialize UserProfile from state service if cascading parameter is null
        if (UserProfile == null)
        {
            var userName = State.User.Identity?.Name;
            DashboardLogger.LogWarning("Dashboard OnInitializedAsync - UserProfile is NULL, attempting to initialize for user: {UserName}", 
                userName ?? "NULL");
            
            if (!string.IsNullOrEmpty(userName))
            {
                // Loads the profile for the signed-in name into the state service, then copies it
                // here. If that still yields null, the else branch below logs an error and the
                // storage and subscription steps are skipped.
                await UserProfileStateService.InitializeAsync(userName);
                UserProfile = UserProfileStateService.UserProfile;
                DashboardLogger.LogInformation("Dashboard OnInitializedAsync - After initialization, UserProfile is {IsNull}",
                    UserProfile == null ? "NULL" : "NOT NULL");
            }
        }

        if (UserProfile != null)
        {
            // Logs only whether an encryption key exists, never the key itself. A missing
            // directory or quota is logged as "NULL" or 0.
            DashboardLogger.LogInformation("Dashboard OnInitializedAsync - UserProfile Details: UserId={UserId}, UserName={UserName}, UserDirectory={UserDirectory}, StorageQuota={StorageQuota}, EncryptionKey={HasEncryptionKey}",
                UserProfile.UserId,
                UserProfile.UserName,
                UserProfile.UserDirectory ?? "NULL",
                UserProfile.StorageQuota ?? 0,
                string.IsNullOrEmpty(UserProfile.EncryptionKey) ? "NULL" : "HAS VALUE");

            // The folder name is UserDirectory with all spaces removed, or UserName when
            // UserDirectory is null. For example, "My Files" becomes "MyFiles". Refresh repeats
            // the same rule to build item URLs.
            var userDir = UserProfile.UserDirectory == null ? UserProfile.UserName : UserProfile.UserDirectory.Replace(" ", "");
            UserDirectory = Path.Combine(GlobalVariable.FTPStorageDirectory, @"uploads", userDir);
            
            DashboardLogger.LogInformation("Dashboard OnInitializedAsync - UserDirectory path: {UserDirectory}", UserDirectory);
            
            // Creates the folder on a first visit and does nothing if it already exists. Refresh
            // lists this folder with Directory.GetFiles, which needs it to exist.
            Directory.CreateDirectory(UserDirectory);
            currentPath = UserDirectory;
            
            // Call Refresh - it will set fileItems and the storage totals
            await Refresh(currentPath);

            await GetSubscriptions();
      
            // currentPath still equals UserDirectory here, so the statistics cover the user's
            // whole tree.
            fileStats = GetFileStatistics(currentPath);

            DashboardLogger.LogInformation("Dashboard OnInitializedAsync - Refresh completed, fileStats is {IsNull}, Count: {Count}",
                fileStats == null ? "NULL" : "NOT NULL",
                fileStats?.Count ?? 0);
        }
        else
        {
            DashboardLogger.LogError("Dashboard OnInitializedAsync - UserProfile is still NULL after initialization attempt!");
        }




        #region Chart Subscription

        // Both shares are percentages of DurationDays, filled by GetSubscriptions. For example, 10
        // elapsed of 30 days gives 33.3 and 66.7. They are computed after GetSubscriptions has
        // run, so the values come from the last matching subscription. With no match DurationDays
        // stays 0 and, as in the storage chart, the shares are 0 and 100.
        var elapsedDaysPercentage = DurationDays > 0 ? (double)ElapsedDays / DurationDays * 100 : 0;
       var remainingDaysPercentage = DurationDays > 0 ? (double)RemainingDays / DurationDays * 100 : 100;

        SubscriptionData = new double[] { elapsedDaysPercentage, remainingDaysPercentage };
        Subscriptionlabels = new string[] { "Used Days(" + ElapsedDays + ")", $"Remaining Days({RemainingDays})" };

        #endregion

        #region Storage Chart

        // Both values are in bytes. For example, a 5 GB quota (5368709120 bytes) with 1073741824
        // bytes used gives 20 used and 80 available.
        var UsedStoragePercentage = StorageQuota >0 ? UsedStorage / StorageQuota * 100 : 0;
        var AvailableStoragePercentage = StorageQuota >0 ? AvailableStorage / StorageQuota * 100 : 100;

        UsageData = new double[] { UsedStoragePercentage, AvailableStoragePercentage };
        // AvailableStorage is turned into a long through its string form so that
        // ConvertSizeToString can format it.
        UsageDatalabels = new string[] { "Used Space("+ ConvertSizeToString(UsedStorage) + ")", "Free Space(" + ConvertSizeToString(long.Parse(AvailableStorage.ToString())) + ")" };


        #endregion


    }

    /// <summary>
    /// Walks every subscription in the service's DataSource. It acts on each one whose Type name
    /// appears in the profile's AssignedSubscriptions. Each match overwrites the day counts, so the
    /// last matching subscription decides them. With no match, or no assigned list, every field
    /// keeps its default.
    /// </summary>
    private async Task GetSubscriptions()
    {
        var subscriptions = SubscriptionsService.DataSource;

        foreach (var sub in subscriptions)
        {

            if (UserProfile.AssignedSubscriptions != null)
            {
                if (UserProfile.AssignedSubscriptions.Contains(sub.Type.ToString()))
                {

                     // Set from the whole assigned list rather than the current subscription, so
                     // it is true whenever Unlimited is among the assignments.
                     IsUnlimitedSubscription = UserProfile.AssignedSubscriptions.Contains(SubscriptionType.Unlimited.ToString()) ;
                    IsUserSubscription = true;

                    var isRenewed = await LinkSubscriptionsService.CheckIfSubscriptionIsRenewed(UserProfile.UserId);
                    IsRenewalSubscription = isRenewed;
                    DurationDays = sub.DurationDays;

                    // Counts days from the date the subscription was linked to this user, looked
                    // up by user id and subscription id.
                    ElapsedDays = GetElapsedDays(
                        LinkSubscriptionsService.GetLinkSubscriptionDateAsync(UserProfile.UserId, sub.Id));

                    // Goes negative once ElapsedDays exceeds DurationDays. For example, 30 days
                    // with 35 elapsed gives -5.
                    RemainingDays = sub.DurationDays - ElapsedDays;
                }
            }

           
        }

    }

    /// <summary>
    /// Returns whole days since the given date, measured against local DateTime.Now. The cast
    /// truncates, so 2.9 days gives 2. A null date gives 0.
    /// </summary>
    private int GetElapsedDays(DateTime? linkeddate)
    {
        if (linkeddate == null)
            return 0;

        double totalDays = (DateTime.Now - linkeddate)?.TotalDays ?? 0;

        return (int)totalDays;

    }


    /// <summary>
    /// Returns the name of the folder that contains the path. For example, "/data/users/a.txt"
    /// gives "users".
    /// </summary>
    private static string GetLastFolderName(string path)
    {
        return Path.GetFileName(Path.GetDirectoryName(path));
    }

    /// <summary>
    /// Recursively scans directoryPath and groups files by lower-cased extension, so ".ZIP" and
    /// ".zip" share one entry. Files without an extension fall under the empty key. An empty tree
    /// gives an empty dictionary.
    /// </summary>
    private static Dictionary<string, (int count, long totalSize)> GetFileStatistics(string directoryPath)
    {
        var stats = new Dictionary<string, (int count, long totalSize)>();

        var files = Directory.EnumerateFiles(directoryPath, "*.*", SearchOption.AllDirectories);
        foreach (var file in files)
        {
            var extension = Path.GetExtension(file).ToLowerInvariant(); // ".txt", ".jpg", ...
            var fileInfo = new FileInfo(file);
            var fileSize = fileInfo.Length;

            if (stats.ContainsKey(extension))
            {
                // The dictionary holds value tuples, so the entry is replaced with a new tuple
                // rather than changed in place. For example, (2, 300) plus a 100-byte file becomes
                // (3, 400).
                stats[extension] = (stats[extension].count + 1, stats[extension].totalSize + fileSize);
            }
            else
            {
                stats[extension] = (1, fileSize);
            }
        }

        return stats;
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or TB is reached, keeping up to two
    /// decimals. For example, 1536 gives "1.5 KB" and 0 gives "0 B".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        string[] suffix = { "B", "KB", "MB", "GB", "TB" };
        double readable = bytes;
        int i = 0;
        while (readable >= 1024 && i < suffix.Length - 1)
        {
            readable /= 1024;
            i++;
        }
        return $"{readable:0.##} {suffix[i]}";
    }
    #endregion
    #region Methods


    /// <summary>
    /// Rebuilds the item list for folderPath and recomputes the storage fields that
    /// OnInitializedAsync later turns into chart data. Only the top level of folderPath is listed,
    /// while sizes and counts are recursive.
    /// </summary>
    private async Task Refresh(string folderPath)
    {
        var userDir = UserProfile.UserDirectory == null ? UserProfile.UserName : UserProfile.UserDirectory.Replace(" ", ""); ;

        currentPath = folderPath;

        // Icon holds SVG markup and Image an image path, both chosen by exact, case-sensitive
        // extension match. Type is "image" only for ".jpg" and ".png". The URL joins the last
        // folder name of the FTP storage directory, "uploads", the user folder and the file's path
        // relative to UserDirectory, using forward slashes.
        var files = Directory.GetFiles(folderPath)
            .Select(f => new FileItem
            {
                Name = Path.GetFileName(f),
                Icon = Path.GetExtension(f) == ".pdf"
                                ? "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,2H6C4.9,2,4,2.9,4,4v16c0,1.1,0.89,2,1.99,2H15v-8h5V8L14,2z M13,9V3.5L18.5,9H13z M17,21.66V16h5.66v2h-2.24 l2.95,2.95l-1.41,1.41L19,19.41l0,2.24H17z\"/></g>"
                                : Path.GetExtension(f) == ".txt"
                                    ? "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M2.5,4v3h5v12h3V7h5V4H2.5z M21.5,9h-9v3h3v7h3v-7h3V9z\"/></g></g></g>"
                                    : "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,2H6C4.9,2,4,2.9,4,4v16c0,1.1,0.89,2,1.99,2H15v-8h5V8L14,2z M13,9V3.5L18.5,9H13z M17,21.66V16h5.66v2h-2.24 l2.95,2.95l-1.41,1.41L19,19.41l0,2.24H17z\"/></g>",
                Image = Path.GetExtension(f) == ".pdf"
                                ? "img/pdf1_100px.png"
                                : Path.GetExtension(f) == ".zip"
                                    ? "img/zip1_100px.png"
                                    : Path.GetExtension(f) == ".rar"
                                        ? "img/rar1_100px.png"
                                        : Path.GetExtension(f) == ".enc"
                                            ? "img/data_encryption_100px.png"
                                            : Path.GetExtension(f) == ".jpg" | Path.GetExtension(f) == ".png" | Path.GetExtension(f) == ".jpeg" | Path.GetExtension(f) == ".svg"
                                                ? "img/image_file1_100px.png"
                                                : "img/file_invoice_100px.png",
                Size = new System.IO.FileInfo(f).Length,
                Type = Path.GetExtension(f) == ".jpg" || Path.GetExtension(f) == ".png"
                                ? "image" 
                                : "file",
                Url = $"{GetFolderName(GlobalVariable.FTPStorageDirectory)}/uploads/{userDir}/{Path.GetRelativePath(UserDirectory, f).Replace(Path.DirectorySeparatorChar, '/')}",
                Extension = Path.GetExtension(f)
            }).ToList();
        // Each folder's size and file count include all of its subfolders.
        var folders = Directory.GetDirectories(folderPath)
            .Select(d => new FileItem
            {
                Name = Path.GetFileName(d),
                Icon = Icons.Material.Filled.Folder,
                Image = "img/Documents Folder_100px.png",
                Type = "folder",
                Size = GetFolderFilesSize(Path.Combine(folderPath, Path.GetFileName(d))),
                FilesCount = GetFolderFilesCount(Path.Combine(folderPath, Path.GetFileName(d)))
            }).ToList();

        fileItems = folders.Concat(files).ToList();

        fileCount = files.Count;
        if (Directory.Exists(folderPath))
        {
            // Replaces the top-level count set just above with a recursive count. totalFileSize is
            // summed over the same recursive list.
            fileCount = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories).Count();
            totalFileSize = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories).Sum(t => new System.IO.FileInfo(t).Length);
        }

        folderCount = folders.Count;

        if (Directory.Exists(UserDirectory))
        {
            UsedStorage = Directory.GetFiles(UserDirectory, "*", SearchOption.AllDirectories).Sum(t => new System.IO.FileInfo(t).Length);
        }

        // A null or non-positive profile quota leaves StorageQuota unchanged. Otherwise the quota
        // is read as gibibytes, so 2 becomes 2147483648 bytes.
        if (UserProfile.StorageQuota > 0)
        {
            StorageQuota = (UserProfile.StorageQuota ?? 0) * 1073741824.0;
        }

        AvailableStorage = StorageQuota - UsedStorage;

    }


    /// <summary>
    /// Appends a separator so that GetParent returns the directory itself rather than its parent.
    /// That yields the directory's own name: "/srv/ftp" becomes "/srv/ftp/", which gives "ftp". A
    /// parent with an empty name gives "".
    /// </summary>
    private string GetFolderName(string path)
    {
        string folderName = "";

        // Make sure the path ends with a directory separator
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            path += Path.DirectorySeparatorChar;

        // Get the parent directory of the path
        DirectoryInfo parentDirectory = Directory.GetParent(path);

        // Check if the parent directory has a name
        if (parentDirectory.Name != "")
        {
            folderName = parentDirectory.Name;
        }

        return folderName;
    }

    /// <summary>
    /// Counts files under path, including all subfolders. A missing folder gives 0.
    /// </summary>
    private long GetFolderFilesCount(string path)
    {
        if (!Directory.Exists(path))
            return 0;

        return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Count();
    }

    /// <summary>
    /// Sums the byte length of every file under path, recursively, and returns the total as a
    /// double. A missing folder gives 0.
    /// </summary>
    private double GetFolderFilesSize(string path)
    {
        if (!Directory.Exists(path))
            return 0;

        return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Sum(t => new System.IO.FileInfo(t).Length);
    }

    /// <summary>
    /// Maps an extension, matched case-insensitively and including the dot, to a MudBlazor colour.
    /// For example, ".ZIP" maps to Info, and any unlisted extension maps to Default.
    /// </summary>
    private Color GetFileTypeColor(string extension)
    {
        return extension.ToLower() switch
        {
            ".bak" or ".dmp" => Color.Primary,
            ".rar" or ".zip" or ".7z" => Color.Info,
            ".doc" or ".txt" or ".docx" => Color.Secondary,
            ".pdf" => Color.Error,
            ".bmp" or ".png" or ".jpg" or ".svg" or ".jpeg" => Color.Success,
            ".enc" => Color.Warning,
            _ => Color.Default
        };
    }

    /// <summary>
    /// Formats binary units, with two decimals below 10 units and one decimal above. For example,
    /// 1536 bytes gives "1.5KB" and 15360000 bytes gives "14.6MB". Anything under 1024 bytes gives
    /// "&lt;1KB", and sizes of a gigabyte or more stay in GB.
    /// </summary>
    private string ConvertSizeToString(long bytes)
    {
        var totalSize = new decimal(bytes);
        var kbSize = new decimal(1 << 10);
        var mbSize = new decimal(1 << 20);
        var gbSize = new decimal(1 << 30);
        string sizeString;

        if (totalSize < kbSize)
            sizeString = "<1KB";
        else if (totalSize < mbSize)
            sizeString = $"{Math.Round(totalSize / kbSize, totalSize < 10 * kbSize ? 2 : 1, MidpointRounding.AwayFromZero):##,###.##}KB";
        else if (totalSize < gbSize)
            sizeString = $"{Math.Round(totalSize / mbSize, totalSize < 10 * mbSize ? 2 : 1, MidpointRounding.AwayFromZero):##,###.##}MB";
        else if (totalSize >= gbSize)
            sizeString = $"{Math.Round(totalSize / gbSize, totalSize < 10 * gbSize ? 2 : 1, MidpointRounding.AwayFromZero):##,###.##}GB";
        else
            sizeString = "n/a";

        return sizeString;
    }


    #endregion

    /// <summary>
    /// Row type for the Elements list. ToString gives, for example, "H - Hydrogen". Group is not
    /// set by the list above.
    /// </summary>
    public class Element
    {
        public string Group { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
        public string Sign { get; set; }
        public double Molar { get; set; }

        public override string ToString()
        {
            return Sign + " - " + Name;
        }
    }

    /// <summary>
    /// One folder or file entry for the page. Url and Extension are set only for files, and
    /// FilesCount only for folders. Size is in bytes, recursive for folders.
    /// </summary>
    private class FileItem
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Image { get; set; }
        public double Size { get; set; }
        public string Type { get; set; }

        public string Url { get; set; }

        public string Extension { get; set; }
        public long FilesCount { get; set; }
    }
}
