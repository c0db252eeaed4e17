/*
 * Runs tests that change process-wide state, namely the TZ environment variable and the current
 * working directory, inside a collection with parallelization turned off. Two tests wrap their
 * calls in InMoscowAsync, which swaps TZ and restores it afterwards. They check that transaction
 * times come back as UTC and that the staff day starts at local midnight. The contract test writes
 * a Word template under a temporary working directory and checks that the partner join mail
 * carries a filled copy of it.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Models;
using telmeRex.Services.Models;
using Xunit;

namespace telmeRex.Services.Tests.Core;

/// <summary>
/// DisableParallelization keeps this collection from running alongside other test collections,
/// which would otherwise see the changed time zone or working directory.
/// </summary>
[CollectionDefinition(nameof(ProcessWideTests), DisableParallelization = true)]
public class ProcessWideCollection;

// These tests change the process's time zone or working directory, so they run alone.
[Collection(nameof(ProcessWideTests))]
public class ProcessWideTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    [Fact]
    public async Task Transaction_times_are_utc_on_a_server_in_another_time_zone()
    {
        var user = await fixture.AddUserAsync();
        var now = DateTime.UtcNow;
        await fixture.AddAsync(new Transaction { StaffId = user.StaffId!.Value, Sum = 50, DateTimeUtc = now, DateCreatedUtc = now });
        using var core = fixture.Compose();

        await InMoscowAsync(() =>
        {
            var item = Assert.Single(core.Transactions.GetTransactionsList(user.Name).Items);

            // The DateTimeUtc string must parse back to the stored UTC instant within 1 ms, even
            // after the local zone has changed.
            Assert.Equal(now, DateTimeOffset.Parse(item.DateTimeUtc).UtcDateTime, TimeSpan.FromMilliseconds(1));
            return Task.CompletedTask;
        });
    }

    [Fact]
    public async Task Balance_counts_the_staff_day_on_a_server_in_another_time_zone()
    {
        var user = await fixture.AddUserAsync();
        using var core = fixture.Compose();

        await InMoscowAsync(async () =>
        {
            // DateTime.Today is taken after the switch, so this is midnight in the swapped zone,
            // converted to UTC.
            var dayStartUtc = DateTime.Today.ToUniversalTime();
            // The transaction is 30 minutes after local midnight and splits into 50 compensation
            // and 150 purse.
            await fixture.AddAsync(new Transaction { StaffId = user.StaffId!.Value, Sum = 200, CompensationSum = 50, PurseSum = 150, DateTimeUtc = dayStartUtc.AddMinutes(30), DateCreatedUtc = dayStartUtc });

            // Only the compensation part counts against the balance, so 500 - 50 = 450, and the
            // purse sum for the period is 150.
            Assert.Equal(450m, core.Customers.Get(user.Name).ActualBalance);
            Assert.Equal(150m, await core.Customers.GetTransactionPurseSumInPeriodAsync(user.Name));
        });
    }

    /// <summary>
    /// Saves TZ, sets it, and clears TimeZoneInfo's cache so the local zone is read again. The
    /// finally block restores the old value and clears the cache again, even when the test fails.
    /// </summary>
    private static async Task InMoscowAsync(Func<Task> test)
    {
        var timeZone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
        TimeZoneInfo.ClearCachedData();
        try
        {
            await test();
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", timeZone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public async Task Contract_fills_placeholders_that_share_a_line()
    {
        // The template goes under Documents with this file name inside a fresh temporary folder,
        // and the folder is then made the working directory, so the service finds the file by a
        // relative path.
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Documents"));
        using (var template = WordprocessingDocument.Create(Path.Combine(folder, "Documents", "restaurant_contract_2025.docx"), WordprocessingDocumentType.Document))
        {
            // Both placeholders share a single Text run, which is the case this test name covers.
            template.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("КПП/ИНН: @kpp/@inn")))));
        }
        // A random suffix makes the legal name unique, so the mail can be found by its subject in
        // the shared database.
        var legalName = "OOO Line " + Guid.NewGuid().ToString("N")[..6];
        using var core = fixture.Compose();
        var workingDirectory = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(folder);
        try
        {
            await core.Partners.JoinAsync(new JoinPartnersModel { LegalName = legalName, Inn = "7701234567", Kpp = "770101001" });
        }
        finally
        {
            Directory.SetCurrentDirectory(workingDirectory);
            Directory.Delete(folder, true);
        }

        // A new context reads the saved notification together with its attachments. Exactly one
        // attachment is expected, and it must be the filled contract.
        var mail = await fixture.NewContext().EmailNotifications.Include(n => n.Attachments).SingleAsync(n => n.Subject.EndsWith(legalName));
        using var contract = WordprocessingDocument.Open(new MemoryStream(Assert.Single(mail.Attachments).Content), false);
        Assert.Equal("КПП/ИНН: 770101001/7701234567", contract.MainDocumentPart!.Document!.Body!.InnerText);
    }
}
