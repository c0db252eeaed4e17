/*
 * Turns partner web-form submissions into email notifications sent to the restaurant manager
 * address from the service settings. A call-back request becomes a short HTML message. A join
 * request also fills a Word contract template, replacing "@name" placeholders in its body, headers
 * and footers with the company's legal and bank details, and attaches the filled document. Form
 * values are HTML-encoded before they go into message bodies, but go into the document as raw
 * text.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Contracts;
using telmeRex.Services.Models;
using System.Net;
using System.Text;

namespace telmeRex.Services {

	public class PartnerService : Service, IPartnerService {

		private EmailNotificationRepository _emailNotificationRepository;

		public PartnerService(IServiceSettings serviceSettings, EmailNotificationRepository emailNotificationRepository) : base(serviceSettings) {
			_emailNotificationRepository = emailNotificationRepository;
		}

		/// <summary>
		/// Each field is encoded before it is embedded in the HTML body and in the mailto and tel
		/// links. The repository's task is returned directly rather than awaited here.
		/// </summary>
		public Task CallMeBackAsync(CallMeBackPartnersModel model) {
			var name = WebUtility.HtmlEncode(model.Name);
			var email = WebUtility.HtmlEncode(model.Email);
			var phone = WebUtility.HtmlEncode(model.Phone);
			var body = $"Контактные данные для связи:<br><br><br>" +
				$"Имя: {name}" +
				$"<br><br>Email: <a href=\"mailto:{email}\">{email}</a>" +
				$"<br><br>Телефон: <a href=\"tel:{phone}\">{phone}</a>";
			return _emailNotificationRepository.CreateCommonNotificationAsync(ServiceSettings.NotificationSettings.RestaurantManagerMail, body, "Получен запрос на звонок от потенциального партнёра " + model.Name,
				ServiceSettings.WebsiteDomain);
		}

		public async Task JoinAsync(JoinPartnersModel model) {
			var email = WebUtility.HtmlEncode(model.Email);
			var phone = WebUtility.HtmlEncode(model.Phone);
			var body = $"Название ресторана {WebUtility.HtmlEncode(model.RestaurantName)}" +
				$"<br><br>Фактический адрес {WebUtility.HtmlEncode(model.Address)}" +
				$"<br><br>Сайт {SiteLink(model.Site)}" +
				$"<br><br>Комментарий {WebUtility.HtmlEncode(model.Comment)}" +
				$"<br><br><br><br>" +
				$"НДС {model.NdsRate}% " +
				$"<br><br>" +
				$"<br><br>Контактные данные для связи:<br><br>" +
				$"Имя: {WebUtility.HtmlEncode(model.ContactName)}" +
				$"<br><br>Должность {WebUtility.HtmlEncode(model.ContactPosition)}" +
				$"<br><br>Email: <a href=\"mailto:{email}\">{email}</a>" +
				$"<br><br>Телефон: <a href=\"tel:{phone}\">{phone}</a>";
			// Keys match case-insensitively here and in ReplacePlaceholders. Without VAT, the rate
			// placeholder becomes "__" instead of a percentage.
			var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				{"@inn",model.Inn },
				{"@legalname", model.LegalName },
				{"@headname", model.HeadName },
				{"@headposition", model.HeadPosition },
				{"@kpp", model.Kpp },
				{"@ogrn", model.Ogrn },
				{"@legaladdress", model.LegalAddress },
				{"@bik", model.Bik },
				{"@bankname", model.BankName },
				{"@corraccount", model.CorrespondentAccount },
				{"@settlementaccount", model.SettlementAccount },
				{"@ndsrate", model.WithNds ? $"{model.NdsRate}%" : "__" },
				{"@phone", model.Phone },
				{"@email", model.Email}
			};
			// The path is relative, so the template is looked up under the process's current
			// working directory.
			var templatePath = Path.Join("Documents", "restaurant_contract_2025.docx");
			if (!File.Exists(templatePath)) {
				throw new FileNotFoundException("Contract template missing");
			}

			// The template is copied into a growable MemoryStream so the package can be opened for
			// editing without changing the file on disk.
			var templateBytes = await File.ReadAllBytesAsync(templatePath);
			using var ms = new MemoryStream();
			ms.Write(templateBytes);

			// Disposing the document at the end of this block saves the edits back into ms, which
			// is why ms.ToArray() is read only after the block.
			using (var wordDoc = WordprocessingDocument.Open(ms, true)) {
				if (wordDoc.MainDocumentPart != null) {
					ReplacePlaceholders(wordDoc.MainDocumentPart, map);
					foreach (var header in wordDoc.MainDocumentPart.HeaderParts) {
						ReplacePlaceholders(header, map);
					}
					foreach (var footer in wordDoc.MainDocumentPart.FooterParts) {
						ReplacePlaceholders(footer, map);
					}
				}
			}

			var files = new List<ActionFile>(1)
			{
				new ActionFile("Договор_" + model.LegalName + ".docx", ms.ToArray())
			};

			await _emailNotificationRepository.CreateCommonNotificationAsync(ServiceSettings.NotificationSettings.RestaurantManagerMail, body,
				"Получен договор на подписание " + model.LegalName, ServiceSettings.WebsiteDomain, null, null, null, null, null, null, "noreply@mailer.example", "", files);

		}


		/// <summary>
		/// Only absolute http or https addresses become links. Anything else, such as a relative
		/// string or another scheme, is shown as encoded text, and null gives an empty string.
		/// </summary>
		private static string SiteLink(string? site) {
			var encoded = WebUtility.HtmlEncode(site);
			if (Uri.TryCreate(site, UriKind.Absolute, out var uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) {
				return $"<a href=\"{encoded}\">{encoded}</a>";
			}
			return encoded ?? string.Empty;
		}

		/// <summary>
		/// Replaces placeholders even when Word splits them across several Text elements. Each pass
		/// joins the texts from i into a window long enough to hold the longest key after position
		/// from. It then replaces the earliest match and restarts at the run that received the
		/// value.
		/// </summary>
		static void ReplacePlaceholders(OpenXmlPart part, IReadOnlyDictionary<string, string> map) {
			var texts = part.RootElement!.Descendants<Text>().ToList();
			if (texts.Count == 0) {
				return;
			}

			var maxPlaceholderLength = map.Keys.Max(k => k.Length);
			var offset = 0;
			for (var i = 0; i < texts.Count; i++) {
				var from = offset;
				offset = 0;
				var runs = new List<int>();
				var builder = new StringBuilder();
				for (var j = i; builder.Length < from + maxPlaceholderLength && j < texts.Count; j++) {
					runs.Add(j);
					builder.Append(texts[j].Text);
				}

				if (builder.Length == 0) {
					continue;
				}

				var combined = builder.ToString();
				// Casting IndexOf to uint turns -1 into the largest value, so absent keys sort
				// last and the earliest match is tried first.
				foreach (var (key, value) in map.OrderBy(p => (uint)combined.IndexOf(p.Key, from, StringComparison.OrdinalIgnoreCase))) {
					var idx = combined.IndexOf(key, from, StringComparison.OrdinalIgnoreCase);
					if (idx < 0) {
						continue;
					}

					var runStart = 0;
					var startRun = -1;
					var startIndex = 0;
					// Sums run lengths to find which Text holds the match start and the offset
					// within that Text.
					foreach (var runIndex in runs) {
						var len = texts[runIndex].Text!.Length;
						if (idx < runStart + len) {
							startRun = runIndex;
							startIndex = idx - runStart;
							break;
						}
						runStart += len;
					}

					if (startRun == -1) {
						break;
					}

					var remaining = key.Length;
					var endRun = startRun;
					var prefix = texts[endRun].Text![..startIndex];
					// Cuts the key out run by run. For example, with the runs "x @in" and "n, ok"
					// and the key "@inn", the first run becomes "x " and remaining drops from 4 to
					// 1; the second run then becomes ", ok".
					while (remaining > 0 && endRun < texts.Count) {
						var text = texts[endRun].Text!;
						var canUse = text.Length - startIndex;
						var take = Math.Min(remaining, canUse);
						var head = text[..startIndex];
						var tail = text[(startIndex + take)..];
						texts[endRun].Text = head + tail;
						remaining -= take;
						endRun++;
						startIndex = 0;
					}

					// When the key spans several runs, the last run's leftover text moves into the
					// start run and that last run is emptied. In the example, the start run
					// becomes "x " + value + ", ok".
					var suffix = texts[endRun - 1].Text![(endRun - 1 == startRun ? prefix.Length : 0)..];
					if (endRun - 1 != startRun) {
						texts[endRun - 1].Text = string.Empty;
					}
					texts[startRun].Text = prefix + value + suffix;

					// Rescans from the start run, with offset pointing just past the inserted
					// value so the value itself is never searched.
					i = startRun - 1;
					offset = texts[startRun].Text!.Length - suffix.Length;
					break;
				}
			}
		}

	}
}
