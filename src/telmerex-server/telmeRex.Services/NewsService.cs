/*
 * Builds a news page model for a user from the repository's paging call. The model carries the
 * total count reported through the out parameter, the requested page number and an empty item
 * list.
 */
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Services.Models.News;
using System.Collections.Generic;

namespace telmeRex.Services
{
	public class NewsService: Service
	{
		private readonly NewsRepository _newsRepository;

		public NewsService(IServiceSettings serviceSettings, NewsRepository newsRepository) : base(serviceSettings)
		{
			_newsRepository = newsRepository;
		}

		/// <summary>
		/// With the defaults, the first page of up to 50 news items is requested.
		/// </summary>
		public NewsListModel GetNewsList(string userName, int page = 1, int limit = 50)
		{
			_newsRepository.GetNews(userName, page, limit, out int total);

			return new NewsListModel()
			{
				Total = total,
				Page = page,
				Items = new List<NewsModel>()
			};
		}
	}
}
