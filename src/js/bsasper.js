// Page script of the registration page (fr/Inscription.aspx): $$ finds an ASP.NET control by its
// server ID, and .bsasper() gives its inputs Bootstrap's form look.

// The element whose id is the control's ID, or the client id that ASP.NET builds from it (..._ID).
function $$(id) {
    return document.getElementById(id) || document.querySelector('[id$="_' + id + '"]');
}

// Gives the text inputs of the set Bootstrap's form-control class; returns the set.
jQuery.fn.bsasper = function () {
    this.filter(':text, :password, [type=email], [type=tel], [type=number]').addClass('form-control');
    return this;
};
