using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Web.Http;
using System.Web.Http.Results;

using CyneRex.AI.Abstracts.Dtos;

namespace CyneRex.AI.Chat.Api.Helpers
{
    /// <summary>
    /// Хелпер для формирования JSON-ответов в контроллерах.
    /// </summary>
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        };

        /// <summary>
        /// Создает успешный ответ с данными в формате JSON.
        /// </summary>
        /// <param name="request">HTTP-запрос.</param>
        /// <param name="data">Данные для сериализации.</param>
        /// <param name="statusCode">HTTP статус ответа.</param>
        /// <returns>IHttpActionResult с JSON ответом.</returns>
        public static IHttpActionResult ToJsonResponse(
            HttpRequestMessage request,
            object data,
            HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            var response = request.CreateResponse(statusCode);
            response.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return new ResponseMessageResult(response);
        }

        /// <summary>
        /// Создает ответ с ошибкой.
        /// </summary>
        /// <param name="request">HTTP-запрос.</param>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="statusCode">HTTP статус ответа.</param>
        /// <returns>IHttpActionResult с ответом об ошибке.</returns>
        public static IHttpActionResult ToErrorResponse(
            HttpRequestMessage request,
            string errorMessage,
            HttpStatusCode statusCode = HttpStatusCode.InternalServerError)
        {
            var data = new { error = errorMessage };
            return ToJsonResponse(request, data, statusCode);
        }
    }
}
