/*
 * Maps the HTTP status codes the Twitter REST API can return to Japanese messages held in
 * Description attributes. A numeric status can be cast to this enum and its text read with
 * GetDescription, as the library tests do for NotFound.
 */
using System.ComponentModel;

namespace Elvinor.WebService.Twitter
{
	/// <summary>
	/// Twitter REST APIが返すHTTPステータスコードとその説明
	/// </summary>
	public enum TwitterAPIResponseDescription
	{
		[Description( "成功しました。" )]
		OK = 200,

		[Description( "新しいデータはありません。" )]
		NotModified = 304,

		[Description( "リクエストが不正です。API制限を超えた可能性があります。" )]
		BadRequest = 400,

		[Description( "認証情報が間違っているか、不足しています。" )]
		Unauthorized = 401,

		[Description( "リクエストは理解されましたが、拒否されました。" )]
		Forbidden = 403,

		[Description( "指定されたURIは存在しないか、ユーザーが見つかりません。" )]
		NotFound = 404,

		[Description( "検索APIに無効な形式が指定されました。" )]
		NotAcceptable = 406,

		[Description( "検索APIの制限を超えました。" )]
		EnhanceYourCalm = 420,

		[Description( "Twitterの内部でエラーが発生しました。" )]
		InternalServerError = 500,

		[Description( "Twitterがダウンしているか、更新中です。" )]
		BadGateway = 502,

		[Description( "Twitterが過負荷状態です。しばらくしてから再度お試しください。" )]
		ServiceUnavailable = 503,
	}
}
