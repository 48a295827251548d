/*
 * Lists messages page by page and creates new ones from the Manage area. The sender is always the
 * current user; for private messages the posted comma-separated recipient ids are parsed into an
 * array, and other types pass null recipients to the message service.
 */
using MyWeb.Attributes;
using MyWeb.Exceptions;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using System;
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class MessagesController : Controller
    {
        private readonly IMessageService _messageService;
        private readonly IBaseService _baseService;
        public MessagesController(IMessageService messageService, IBaseService baseService)
        {
            _messageService = messageService;
            _baseService = baseService;
        }


        public ActionResult Index(MessageQuery query)
        {
            var list = _baseService.PagedQuery<Message>(query);
            ViewBag.Query = query;
            return View(list);
        }

        [HttpGet]
        public ActionResult Edit()
        {

            var item = new Message();
            this.SetReturnUrl("Messages");
            return View(item);
        }


        [HttpPost]
        public ActionResult Edit(Message item, string userIds)
        {
            item.UserId = Service.UserState.Info.Id;

            int[] userIdArray = null;
            if (item.Type == EnumMessageType.Private)
            {
                // Empty entries are dropped, so "3,,7," yields [3, 7] and a null string yields an
                // empty array; Convert.ToInt32 throws on a non-numeric entry.
                userIdArray = (userIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToArray();
            }
            _messageService.Create(item, userIdArray);
            return this.Success();
        }

    }
}
