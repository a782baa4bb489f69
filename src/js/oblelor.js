// Site script of the public pages.

// Puts the product in the cart (ajax/cart/add); a product out of stock asks first.
function addToCart(id, button, outOfStock) {
    if (outOfStock && !confirm(button && button.title ? button.title : 'En rupture de stock')) {
        return false;
    }
    var request = new XMLHttpRequest();
    request.open('POST', '/ajax/cart/add?id=' + encodeURIComponent(id) + '&qty=1');
    request.onload = function () {
        var answer = JSON.parse(request.responseText || '{}');
        if (request.status !== 200) {
            alert(answer.Error || request.statusText);
            return;
        }
        var count = document.getElementById('cartCount');
        if (count) {
            count.textContent = answer.NbItems;
        }
        if (button) {
            button.classList.add('added');
        }
    };
    request.send();
    return false;
}
